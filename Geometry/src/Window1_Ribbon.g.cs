#pragma warning disable 1591

namespace Geometry {
    
    
    public partial class ViewerControl : System.Windows.Controls.ContentControl, System.Windows.Markup.IComponentConnector {
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId) {
            case 1:
                ((ViewerControl)(target)).MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnDragOver);
                ((ViewerControl)(target)).PreviewKeyDown += new System.Windows.Input.KeyEventHandler(this.HandleNumpadKey);
                ((ViewerControl)(target)).GotFocus += new System.Windows.RoutedEventHandler(this.HandleGotFocus);
                return;
            case 2:
                this.rootGrid = ((System.Windows.Controls.Grid)(target));
                this.rootGrid.DragOver += new System.Windows.DragEventHandler(this.HandleDragOver);
                this.rootGrid.Drop += new System.Windows.DragEventHandler(this.HandleDrop);
                return;
            case 3:
                this.mainColumn = ((System.Windows.Controls.ColumnDefinition)(target));
                return;
            case 4:
                this.contentHost = ((MarqueeControl)(target));
                return;
            case 5:
                this.headerText = ((System.Windows.Controls.TextBlock)(target));
                return;
            case 6:
                this.headerBorder = ((System.Windows.Controls.Border)(target));
                this.headerBorder.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnDragStart);
                this.headerBorder.MouseLeave += new System.Windows.Input.MouseEventHandler(this.OnDragEnd);
                return;
            case 7:
                this.toolbarPanelA = ((System.Windows.Controls.WrapPanel)(target));
                this.toolbarPanelA.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnHoverFadeInLeft);
                this.toolbarPanelA.MouseLeave += new System.Windows.Input.MouseEventHandler(this.OnHoverFadeOutLeft);
                return;
            case 8:
                ((System.Windows.Controls.Border)(target)).MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.ToggleGrid);
                return;
            case 9:
                ((System.Windows.Controls.Border)(target)).MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.OnFifthOptionClick);
                return;
            case 10:
                this.toolbarPanelB = ((System.Windows.Controls.WrapPanel)(target));
                return;
            case 11:
                this.buttonA1 = ((System.Windows.Controls.Button)(target));
                this.buttonA1.Click += new System.Windows.RoutedEventHandler(this.OnToggleGroupChecked);
                this.buttonA1.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnPreviewMouseDown);
                this.buttonA1.MouseLeave += new System.Windows.Input.MouseEventHandler(this.OnMouseHover);
                return;
            case 12:
                this.expandToggle = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                this.expandToggle.Click += new System.Windows.RoutedEventHandler(this.OnToggleGroupChecked);
                this.expandToggle.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnPreviewMouseDown);
                this.expandToggle.MouseLeave += new System.Windows.Input.MouseEventHandler(this.OnMouseHover);
                return;
            case 13:
                this.applyButton = ((System.Windows.Controls.Button)(target));
                this.applyButton.Click += new System.Windows.RoutedEventHandler(this.OnToggleGroupChecked);
                this.applyButton.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnPreviewMouseDown);
                this.applyButton.MouseLeave += new System.Windows.Input.MouseEventHandler(this.OnMouseHover);
                return;
            case 14:
                this.buttonA3 = ((System.Windows.Controls.Button)(target));
                this.buttonA3.Click += new System.Windows.RoutedEventHandler(this.OnToggleGroupChecked);
                this.buttonA3.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnPreviewMouseDown);
                this.buttonA3.MouseLeave += new System.Windows.Input.MouseEventHandler(this.OnMouseHover);
                return;
            case 15:
                this.gridToggle = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                this.gridToggle.Click += new System.Windows.RoutedEventHandler(this.OnToggleGroupChecked);
                this.gridToggle.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnPreviewMouseDown);
                this.gridToggle.MouseLeave += new System.Windows.Input.MouseEventHandler(this.OnMouseHover);
                return;
            case 16:
                this.axesToggle = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                this.axesToggle.Click += new System.Windows.RoutedEventHandler(this.OnToggleGroupChecked);
                this.axesToggle.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnPreviewMouseDown);
                this.axesToggle.MouseLeave += new System.Windows.Input.MouseEventHandler(this.OnMouseHover);
                return;
            case 17:
                this.PrimaryToggle = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                this.PrimaryToggle.Click += new System.Windows.RoutedEventHandler(this.OnToggleGroupChecked);
                this.PrimaryToggle.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnPreviewMouseDown);
                this.PrimaryToggle.MouseLeave += new System.Windows.Input.MouseEventHandler(this.OnMouseHover);
                return;
            case 18:
                this.SecondaryToggle = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                this.SecondaryToggle.Click += new System.Windows.RoutedEventHandler(this.OnToggleGroupChecked);
                this.SecondaryToggle.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnPreviewMouseDown);
                this.SecondaryToggle.MouseLeave += new System.Windows.Input.MouseEventHandler(this.OnMouseHover);
                return;
            case 19:
                this.buttonB1 = ((System.Windows.Controls.Button)(target));
                this.buttonB1.Click += new System.Windows.RoutedEventHandler(this.OnToggleGroupChecked);
                this.buttonB1.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnPreviewMouseDown);
                this.buttonB1.MouseLeave += new System.Windows.Input.MouseEventHandler(this.OnMouseHover);
                return;
            case 20:
                this.smoothingToggle = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                this.smoothingToggle.Click += new System.Windows.RoutedEventHandler(this.OnToggleGroupChecked);
                this.smoothingToggle.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnPreviewMouseDown);
                this.smoothingToggle.MouseLeave += new System.Windows.Input.MouseEventHandler(this.OnMouseHover);
                return;
            case 21:
                ((System.Windows.Controls.Border)(target)).MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.OnSixthOptionClick);
                return;
            case 22:
                this.panelB1 = ((System.Windows.Controls.WrapPanel)(target));
                return;
            case 23:
                this.ExpandButton = ((System.Windows.Controls.Button)(target));
                this.ExpandButton.Click += new System.Windows.RoutedEventHandler(this.OnToggleGroupChecked);
                this.ExpandButton.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnPreviewMouseDown);
                this.ExpandButton.MouseLeave += new System.Windows.Input.MouseEventHandler(this.OnMouseHover);
                return;
            case 24:
                this.SpinDownButton = ((System.Windows.Controls.Button)(target));
                this.SpinDownButton.Click += new System.Windows.RoutedEventHandler(this.OnToggleGroupChecked);
                this.SpinDownButton.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnPreviewMouseDown);
                this.SpinDownButton.MouseLeave += new System.Windows.Input.MouseEventHandler(this.OnMouseHover);
                return;
            case 25:
                this.SpinUpButton = ((System.Windows.Controls.Button)(target));
                this.SpinUpButton.Click += new System.Windows.RoutedEventHandler(this.OnToggleGroupChecked);
                this.SpinUpButton.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnPreviewMouseDown);
                this.SpinUpButton.MouseLeave += new System.Windows.Input.MouseEventHandler(this.OnMouseHover);
                return;
            case 26:
                this.toggleB4 = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                this.toggleB4.Click += new System.Windows.RoutedEventHandler(this.OnToggleGroupChecked);
                this.toggleB4.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnPreviewMouseDown);
                this.toggleB4.MouseLeave += new System.Windows.Input.MouseEventHandler(this.OnMouseHover);
                return;
            case 27:
                this.toggleB5 = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                this.toggleB5.Click += new System.Windows.RoutedEventHandler(this.OnToggleGroupChecked);
                this.toggleB5.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnPreviewMouseDown);
                this.toggleB5.MouseLeave += new System.Windows.Input.MouseEventHandler(this.OnMouseHover);
                return;
            case 28:
                this.toggleC1 = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                this.toggleC1.Click += new System.Windows.RoutedEventHandler(this.OnToggleGroupChecked);
                this.toggleC1.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnPreviewMouseDown);
                this.toggleC1.MouseLeave += new System.Windows.Input.MouseEventHandler(this.OnMouseHover);
                return;
            case 29:
                this.toggleC2 = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                this.toggleC2.Click += new System.Windows.RoutedEventHandler(this.OnToggleGroupChecked);
                this.toggleC2.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnPreviewMouseDown);
                this.toggleC2.MouseLeave += new System.Windows.Input.MouseEventHandler(this.OnMouseHover);
                return;
            case 30:
                this.panelC1 = ((System.Windows.Controls.WrapPanel)(target));
                return;
            case 31:
                ((System.Windows.Controls.Border)(target)).MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.OnSixthOptionClick);
                return;
            case 32:
                this.panelC2 = ((System.Windows.Controls.WrapPanel)(target));
                return;
            case 33:
                DecimalToggle = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                DecimalToggle.Click += new System.Windows.RoutedEventHandler(this.OnToggleGroupChecked);
                DecimalToggle.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnPreviewMouseDown);
                DecimalToggle.MouseLeave += new System.Windows.Input.MouseEventHandler(this.OnMouseHover);
                return;
            case 34:
                this.toggleC4 = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                this.toggleC4.Click += new System.Windows.RoutedEventHandler(this.OnToggleGroupChecked);
                this.toggleC4.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnPreviewMouseDown);
                this.toggleC4.MouseLeave += new System.Windows.Input.MouseEventHandler(this.OnMouseHover);
                return;
            case 35:
                DropdownButton = ((System.Windows.Controls.Button)(target));
                DropdownButton.Click += new System.Windows.RoutedEventHandler(this.OnToggleGroupChecked);
                DropdownButton.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnPreviewMouseDown);
                DropdownButton.MouseLeave += new System.Windows.Input.MouseEventHandler(this.OnMouseHover);
                return;
            case 36:
                this.buttonC2 = ((System.Windows.Controls.Button)(target));
                this.buttonC2.Click += new System.Windows.RoutedEventHandler(this.OnToggleGroupChecked);
                this.buttonC2.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnPreviewMouseDown);
                this.buttonC2.MouseLeave += new System.Windows.Input.MouseEventHandler(this.OnMouseHover);
                return;
            case 37:
                buttonC3 = ((System.Windows.Controls.Button)(target));
                buttonC3.Click += new System.Windows.RoutedEventHandler(this.OnToggleGroupChecked);
                buttonC3.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnPreviewMouseDown);
                buttonC3.MouseLeave += new System.Windows.Input.MouseEventHandler(this.OnMouseHover);
                return;
            case 38:
                this.gridC = ((System.Windows.Controls.Grid)(target));
                return;
            case 39:
                this.contentGrid = ((System.Windows.Controls.Grid)(target));
                this.contentGrid.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnDragStart);
                this.contentGrid.MouseLeave += new System.Windows.Input.MouseEventHandler(this.OnDragEnd);
                return;
            case 40:
                this.borderD1 = ((System.Windows.Controls.Border)(target));
                return;
            case 41:
                this.labelD1 = ((System.Windows.Controls.TextBlock)(target));
                return;
            case 42:
                this.InputTextBox = ((System.Windows.Controls.TextBox)(target));
                this.InputTextBox.KeyDown += new System.Windows.Input.KeyEventHandler(this.OnTabKeyDown);
                this.InputTextBox.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(this.OnPreviewKeyDown);
                return;
            case 43:
                this.labelD2 = ((System.Windows.Controls.TextBlock)(target));
                return;
            case 44:
                this.ValueTextBox = ((System.Windows.Controls.TextBox)(target));
                this.ValueTextBox.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(this.HandleKeyDown);
                return;
            case 45:
                this.borderD2 = ((System.Windows.Controls.Border)(target));
                this.borderD2.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnDragStart);
                this.borderD2.MouseLeave += new System.Windows.Input.MouseEventHandler(this.OnDragEnd);
                return;
            case 46:
                this.OkButton = ((System.Windows.Controls.Button)(target));
                this.OkButton.Click += new System.Windows.RoutedEventHandler(this.OnRefreshClick);
                return;
            case 47:
                this.CancelButton = ((System.Windows.Controls.Button)(target));
                this.CancelButton.Click += new System.Windows.RoutedEventHandler(this.OnEditorSubmit);
                return;
            case 48:
                this.UndoButton = ((System.Windows.Controls.Button)(target));
                this.UndoButton.Click += new System.Windows.RoutedEventHandler(this.OnEditorSubmit);
                return;
            case 49:
                this.RedoButton = ((System.Windows.Controls.Button)(target));
                this.RedoButton.Click += new System.Windows.RoutedEventHandler(this.OnSelectionChanged);
                this.RedoButton.PreviewMouseDown += new System.Windows.Input.MouseButtonEventHandler(this.OnPreviewMouseDown);
                return;
            case 50:
                this.ClearButton = ((System.Windows.Controls.Button)(target));
                this.ClearButton.Click += new System.Windows.RoutedEventHandler(this.OnCancelClick);
                return;
            case 51:
                this.InputBorder = ((System.Windows.Controls.Border)(target));
                this.InputBorder.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnDragStart);
                this.InputBorder.MouseLeave += new System.Windows.Input.MouseEventHandler(this.OnDragEnd);
                return;
            case 52:
                this.panelE1 = ((System.Windows.Controls.WrapPanel)(target));
                this.panelE1.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnHoverFadeInRight);
                this.panelE1.MouseLeave += new System.Windows.Input.MouseEventHandler(this.OnHoverFadeOutRight);
                return;
            case 53:
                ((System.Windows.Controls.Border)(target)).MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.OnFirstOptionClick);
                return;
            case 54:
                ((System.Windows.Controls.Border)(target)).MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.ToggleOutline);
                return;
            case 55:
                this.autoScaleToggle = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                this.autoScaleToggle.Click += new System.Windows.RoutedEventHandler(this.OnToggleGroupChecked);
                return;
            case 56:
                this.toggleE2 = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                this.toggleE2.Click += new System.Windows.RoutedEventHandler(this.OnToggleGroupChecked);
                this.toggleE2.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnPreviewMouseDown);
                this.toggleE2.MouseLeave += new System.Windows.Input.MouseEventHandler(this.OnMouseHover);
                return;
            case 57:
                this.legendPanel = ((System.Windows.Controls.WrapPanel)(target));
                return;
            case 58:
                this.colorToggle = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                this.colorToggle.Click += new System.Windows.RoutedEventHandler(this.OnToggleGroupChecked);
                this.colorToggle.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnPreviewMouseDown);
                this.colorToggle.MouseLeave += new System.Windows.Input.MouseEventHandler(this.OnMouseHover);
                return;
            case 59:
                this.toggleE4 = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                this.toggleE4.Click += new System.Windows.RoutedEventHandler(this.OnToggleGroupChecked);
                this.toggleE4.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnPreviewMouseDown);
                this.toggleE4.MouseLeave += new System.Windows.Input.MouseEventHandler(this.OnMouseHover);
                return;
            case 60:
                this.toggleE5 = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                this.toggleE5.Click += new System.Windows.RoutedEventHandler(this.OnToggleGroupChecked);
                this.toggleE5.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnPreviewMouseDown);
                this.toggleE5.MouseLeave += new System.Windows.Input.MouseEventHandler(this.OnMouseHover);
                return;
            case 61:
                this.toggleF1 = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                this.toggleF1.Click += new System.Windows.RoutedEventHandler(this.OnToggleGroupChecked);
                this.toggleF1.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnPreviewMouseDown);
                this.toggleF1.MouseLeave += new System.Windows.Input.MouseEventHandler(this.OnMouseHover);
                return;
            case 62:
                this.toggleF2 = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                this.toggleF2.Click += new System.Windows.RoutedEventHandler(this.OnToggleGroupChecked);
                this.toggleF2.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnPreviewMouseDown);
                this.toggleF2.MouseLeave += new System.Windows.Input.MouseEventHandler(this.OnMouseHover);
                return;
            case 63:
                this.toggleF3 = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                this.toggleF3.Click += new System.Windows.RoutedEventHandler(this.OnToggleGroupChecked);
                this.toggleF3.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnPreviewMouseDown);
                this.toggleF3.MouseLeave += new System.Windows.Input.MouseEventHandler(this.OnMouseHover);
                return;
            case 64:
                this.SelectorToggle = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                this.SelectorToggle.Click += new System.Windows.RoutedEventHandler(this.OnToggleGroupChecked);
                this.SelectorToggle.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnPreviewMouseDown);
                this.SelectorToggle.MouseLeave += new System.Windows.Input.MouseEventHandler(this.OnMouseHover);
                return;
            case 65:
                this.toggleF5 = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                this.toggleF5.Click += new System.Windows.RoutedEventHandler(this.OnToggleGroupChecked);
                this.toggleF5.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnPreviewMouseDown);
                this.toggleF5.MouseLeave += new System.Windows.Input.MouseEventHandler(this.OnMouseHover);
                return;
            case 66:
                this.toggleF6 = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                this.toggleF6.Click += new System.Windows.RoutedEventHandler(this.OnToggleGroupChecked);
                this.toggleF6.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnPreviewMouseDown);
                this.toggleF6.MouseLeave += new System.Windows.Input.MouseEventHandler(this.OnMouseHover);
                return;
            case 67:
                this.toggleF7 = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                this.toggleF7.Click += new System.Windows.RoutedEventHandler(this.OnToggleGroupChecked);
                this.toggleF7.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnPreviewMouseDown);
                this.toggleF7.MouseLeave += new System.Windows.Input.MouseEventHandler(this.OnMouseHover);
                return;
            case 68:
                this.toggleF8 = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                this.toggleF8.Click += new System.Windows.RoutedEventHandler(this.OnToggleGroupChecked);
                this.toggleF8.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnPreviewMouseDown);
                this.toggleF8.MouseLeave += new System.Windows.Input.MouseEventHandler(this.OnMouseHover);
                return;
            case 69:
                this.toggleF9 = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                this.toggleF9.Click += new System.Windows.RoutedEventHandler(this.OnToggleGroupChecked);
                this.toggleF9.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnPreviewMouseDown);
                this.toggleF9.MouseLeave += new System.Windows.Input.MouseEventHandler(this.OnMouseHover);
                return;
            case 70:
                this.panelF = ((System.Windows.Controls.WrapPanel)(target));
                return;
            case 71:
                ((System.Windows.Controls.Border)(target)).MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.OnFirstOptionClick);
                return;
            case 72:
                ((System.Windows.Controls.Border)(target)).MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.OnSecondOptionClick);
                return;
            case 73:
                this.borderG = ((System.Windows.Controls.Border)(target));
                this.borderG.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.OnSecondOptionClick);
                return;
            case 74:
                this.leftWrapPanel = ((System.Windows.Controls.WrapPanel)(target));
                return;
            case 75:
                this.toggleG1 = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                this.toggleG1.Click += new System.Windows.RoutedEventHandler(this.OnToggleGroupChecked);
                this.toggleG1.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnPreviewMouseDown);
                this.toggleG1.MouseLeave += new System.Windows.Input.MouseEventHandler(this.OnMouseHover);
                return;
            case 76:
                this.toggleG2 = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                this.toggleG2.Click += new System.Windows.RoutedEventHandler(this.OnToggleGroupChecked);
                this.toggleG2.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnPreviewMouseDown);
                this.toggleG2.MouseLeave += new System.Windows.Input.MouseEventHandler(this.OnMouseHover);
                return;
            case 77:
                this.toggleG3 = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                this.toggleG3.Click += new System.Windows.RoutedEventHandler(this.OnToggleGroupChecked);
                this.toggleG3.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnPreviewMouseDown);
                this.toggleG3.MouseLeave += new System.Windows.Input.MouseEventHandler(this.OnMouseHover);
                return;
            case 78:
                this.toggleG4 = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                this.toggleG4.Click += new System.Windows.RoutedEventHandler(this.OnToggleGroupChecked);
                this.toggleG4.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnPreviewMouseDown);
                this.toggleG4.MouseLeave += new System.Windows.Input.MouseEventHandler(this.OnMouseHover);
                return;
            case 79:
                this.toggleG5 = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                this.toggleG5.Click += new System.Windows.RoutedEventHandler(this.OnToggleGroupChecked);
                this.toggleG5.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnPreviewMouseDown);
                this.toggleG5.MouseLeave += new System.Windows.Input.MouseEventHandler(this.OnMouseHover);
                return;
            case 80:
                this.toggleG6 = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                this.toggleG6.Click += new System.Windows.RoutedEventHandler(this.OnToggleGroupChecked);
                this.toggleG6.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnPreviewMouseDown);
                this.toggleG6.MouseLeave += new System.Windows.Input.MouseEventHandler(this.OnMouseHover);
                return;
            case 81:
                this.toggleG7 = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                this.toggleG7.Click += new System.Windows.RoutedEventHandler(this.OnToggleGroupChecked);
                this.toggleG7.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnPreviewMouseDown);
                this.toggleG7.MouseLeave += new System.Windows.Input.MouseEventHandler(this.OnMouseHover);
                return;
            case 82:
                this.ModeToggle = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                this.ModeToggle.Click += new System.Windows.RoutedEventHandler(this.OnToggleGroupChecked);
                this.ModeToggle.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnPreviewMouseDown);
                this.ModeToggle.MouseLeave += new System.Windows.Input.MouseEventHandler(this.OnMouseHover);
                return;
            case 83:
                this.panelH1 = ((System.Windows.Controls.WrapPanel)(target));
                return;
            case 84:
                ((System.Windows.Controls.Border)(target)).MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.OnSecondOptionClick);
                return;
            case 85:
                ((System.Windows.Controls.Border)(target)).MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.OnFourthOptionClick);
                return;
            case 86:
                this.borderH = ((System.Windows.Controls.Border)(target));
                this.borderH.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.OnThirdOptionClick);
                return;
            case 87:
                this.KeypadPanel = ((System.Windows.Controls.WrapPanel)(target));
                return;
            case 88:
                this.toggleH1 = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                this.toggleH1.Click += new System.Windows.RoutedEventHandler(this.OnToggleGroupChecked);
                this.toggleH1.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnPreviewMouseDown);
                this.toggleH1.MouseLeave += new System.Windows.Input.MouseEventHandler(this.OnMouseHover);
                return;
            case 89:
                this.toggleH2 = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                this.toggleH2.Click += new System.Windows.RoutedEventHandler(this.OnToggleGroupChecked);
                this.toggleH2.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnPreviewMouseDown);
                this.toggleH2.MouseLeave += new System.Windows.Input.MouseEventHandler(this.OnMouseHover);
                return;
            case 90:
                this.symbolToggle = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                this.symbolToggle.Click += new System.Windows.RoutedEventHandler(this.OnToggleGroupChecked);
                this.symbolToggle.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnPreviewMouseDown);
                this.symbolToggle.MouseLeave += new System.Windows.Input.MouseEventHandler(this.OnMouseHover);
                return;
            case 91:
                this.toggleH4 = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                this.toggleH4.Click += new System.Windows.RoutedEventHandler(this.OnToggleGroupChecked);
                this.toggleH4.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnPreviewMouseDown);
                this.toggleH4.MouseLeave += new System.Windows.Input.MouseEventHandler(this.OnMouseHover);
                return;
            case 92:
                this.ResultPanel = ((System.Windows.Controls.WrapPanel)(target));
                return;
            case 93:
                this.panelH4 = ((System.Windows.Controls.WrapPanel)(target));
                return;
            case 94:
                ((System.Windows.Controls.Border)(target)).MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.OnThirdOptionClick);
                return;
            case 95:
                ((System.Windows.Controls.Border)(target)).MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.OnFourthOptionClick);
                return;
            case 96:
                this.borderI = ((System.Windows.Controls.Border)(target));
                this.borderI.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.OnFourthOptionClick);
                return;
            case 97:
                this.panelI = ((System.Windows.Controls.WrapPanel)(target));
                return;
            case 98:
                this.ViewToggle = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                this.ViewToggle.Click += new System.Windows.RoutedEventHandler(this.OnToggleGroupChecked);
                this.ViewToggle.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnPreviewMouseDown);
                this.ViewToggle.MouseLeave += new System.Windows.Input.MouseEventHandler(this.OnMouseHover);
                return;
            case 99:
                this.toggleI2 = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                this.toggleI2.Click += new System.Windows.RoutedEventHandler(this.OnToggleGroupChecked);
                this.toggleI2.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnPreviewMouseDown);
                this.toggleI2.MouseLeave += new System.Windows.Input.MouseEventHandler(this.OnMouseHover);
                return;
            case 100:
                this.toggleI3 = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                this.toggleI3.Click += new System.Windows.RoutedEventHandler(this.OnToggleGroupChecked);
                this.toggleI3.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnPreviewMouseDown);
                this.toggleI3.MouseLeave += new System.Windows.Input.MouseEventHandler(this.OnMouseHover);
                return;
            case 101:
                this.HistoryToggle = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                this.HistoryToggle.Click += new System.Windows.RoutedEventHandler(this.OnToggleGroupChecked);
                this.HistoryToggle.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnPreviewMouseDown);
                this.HistoryToggle.MouseLeave += new System.Windows.Input.MouseEventHandler(this.OnMouseHover);
                return;
            case 102:
                this.toggleI5 = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                this.toggleI5.Click += new System.Windows.RoutedEventHandler(this.OnToggleGroupChecked);
                this.toggleI5.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnPreviewMouseDown);
                this.toggleI5.MouseLeave += new System.Windows.Input.MouseEventHandler(this.OnMouseHover);
                return;
            case 103:
                this.toggleI6 = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                this.toggleI6.Click += new System.Windows.RoutedEventHandler(this.OnToggleGroupChecked);
                this.toggleI6.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnPreviewMouseDown);
                this.toggleI6.MouseLeave += new System.Windows.Input.MouseEventHandler(this.OnMouseHover);
                return;
            case 104:
                this.toggleI7 = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                this.toggleI7.Click += new System.Windows.RoutedEventHandler(this.OnToggleGroupChecked);
                this.toggleI7.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnPreviewMouseDown);
                this.toggleI7.MouseLeave += new System.Windows.Input.MouseEventHandler(this.OnMouseHover);
                return;
            case 105:
                this.toggleI8 = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                this.toggleI8.Click += new System.Windows.RoutedEventHandler(this.OnToggleGroupChecked);
                this.toggleI8.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnPreviewMouseDown);
                this.toggleI8.MouseLeave += new System.Windows.Input.MouseEventHandler(this.OnMouseHover);
                return;
            case 106:
                this.PopupToggle = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                this.PopupToggle.Click += new System.Windows.RoutedEventHandler(this.OnToggleGroupChecked);
                this.PopupToggle.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnPreviewMouseDown);
                this.PopupToggle.MouseLeave += new System.Windows.Input.MouseEventHandler(this.OnMouseHover);
                return;
            case 107:
                this.emptyStateGrid = ((System.Windows.Controls.Grid)(target));
                this.emptyStateGrid.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnDragStart);
                this.emptyStateGrid.MouseLeave += new System.Windows.Input.MouseEventHandler(this.OnDragEnd);
                return;
            case 108:
                this.filterGroup = ((System.Windows.Controls.GroupBox)(target));
                return;
            case 109:
                this.labelJ = ((System.Windows.Controls.TextBlock)(target));
                return;
            }
            this.isInitialized = true;
        }
    }
}

#pragma warning restore 1591
