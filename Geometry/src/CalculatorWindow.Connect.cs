/*
 * Connects the calculator window's named elements to fields and event handlers while the WPF
 * markup loader builds the window. The loader calls Connect once for each element that carries a
 * connection id, passing that id and the created object. The switch stores the object in the
 * matching field and, for interactive elements, registers handlers. Most registrations go through
 * static helpers on other Geometry classes, each given the element, a delegate and two integers; a
 * few of the last elements subscribe to their events directly. A field stays null until its id has
 * been connected, so code that reads these fields must run after loading.
 */
namespace Geometry
{
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Markup;

    public partial class CalculatorWindow : ContentControl, System.Windows.Markup.IComponentConnector
    {
        /// <summary>
        /// Because Connect is hidden from editor completion lists and implemented explicitly, it
        /// can only be called through an IComponentConnector reference. That is how the WPF loader
        /// reaches it while building the element tree from markup, so ordinary callers of
        /// CalculatorWindow never see it.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            // connectionId identifies which element target is, and each number must stay paired
            // with the same element in the window's markup. If an id pointed at an element of
            // another type, the cast in its case would throw InvalidCastException. Every listed
            // case ends with return, so one call handles exactly one element. The order of the
            // cases has no effect; only the pairing of id, type and field matters.
            switch (connectionId)
            {
                // Id 1 is cast to CalculatorWindow and not stored in any field. RestoreFocus is
                // the delegate handed to ShapeSketch.AddGotFocusHandler for it. A target of any
                // other type makes the cast throw before the helper is called.
                case 1:
                    global::Geometry.ShapeSketch.AddGotFocusHandler((CalculatorWindow)target, new System.Windows.RoutedEventHandler(this.RestoreFocus), 303, 312);
                    return;
                // The grid is stored in MainGrid before it is passed to the helper, so the helper
                // and the field refer to the same instance. OnSliderMouseMove is the delegate
                // given to VectorFontLoader.BindMouseEnter for this grid.
                case 2:
                    this.MainGrid = (System.Windows.Controls.Grid)target;
                    global::Geometry.VectorFontLoader.BindMouseEnter(this.MainGrid, new System.Windows.Input.MouseEventHandler(this.OnSliderMouseMove), 233, 189);
                    return;
                // Ids 3 and 4 only capture references and register no handlers. Other code in the
                // class can read or change ToolbarRow and Timeline once loading has reached these
                // ids.
                case 3:
                    this.ToolbarRow = (System.Windows.Controls.RowDefinition)target;
                    return;
                case 4:
                    this.Timeline = (global::Geometry.TickerControl)target;
                    return;
                // The toggle gets three registrations through three different helpers:
                // OnToggleClick through FontPopup.BindClick, and the ShowResultLabel and
                // HideResultPanel pair that most buttons below also receive. Because that enter
                // and leave pair is shared by many elements, anything it does for one particular
                // element has to be worked out from its sender or event arguments.
                case 5:
                    this.ModeToggle = (System.Windows.Controls.Primitives.ToggleButton)target;
                    global::Geometry.FontPopup.BindClick(this.ModeToggle, new System.Windows.RoutedEventHandler(this.OnToggleClick), 519, 583);
                    global::Geometry.VectorFontLoader.BindMouseEnter(this.ModeToggle, new System.Windows.Input.MouseEventHandler(this.ShowResultLabel), 273, 325);
                    global::Geometry.ToolpathSimulator.BindMouseLeave(this.ModeToggle, new System.Windows.Input.MouseEventHandler(this.HideResultPanel), 248, 166);
                    return;
                // The panel is kept as a reference only, with no handlers attached here.
                case 6:
                    this.ControlPanel = (System.Windows.Controls.StackPanel)target;
                    return;
                // Ids 7 through 12 follow one pattern. Each button gets its own delegate through
                // LabeledItem.AddPreviewMouseDown, but RouteButtonClick is passed to
                // HighResolutionTimer.AttachPreviewMouseUp for all six. The press side therefore
                // differs per button, while the release side funnels into one method that must
                // tell the buttons apart from its arguments.
                case 7:
                    this.ClearButton = (System.Windows.Controls.Button)target;
                    global::Geometry.LabeledItem.AddPreviewMouseDown(this.ClearButton, new System.Windows.Input.MouseButtonEventHandler(this.OnPauseClicked), 894, 806);
                    global::Geometry.HighResolutionTimer.AttachPreviewMouseUp(this.ClearButton, new System.Windows.Input.MouseButtonEventHandler(this.RouteButtonClick), 859, 835);
                    global::Geometry.VectorFontLoader.BindMouseEnter(this.ClearButton, new System.Windows.Input.MouseEventHandler(this.ShowResultLabel), 685, 761);
                    global::Geometry.ToolpathSimulator.BindMouseLeave(this.ClearButton, new System.Windows.Input.MouseEventHandler(this.HideResultPanel), 663, 713);
                    return;
                // EqualsButton's press delegate is OnPlayClicked. Its release, enter and leave
                // delegates are the same shared trio that ClearButton received.
                case 8:
                    this.EqualsButton = (System.Windows.Controls.Button)target;
                    global::Geometry.LabeledItem.AddPreviewMouseDown(this.EqualsButton, new System.Windows.Input.MouseButtonEventHandler(this.OnPlayClicked), 591, 535);
                    global::Geometry.HighResolutionTimer.AttachPreviewMouseUp(this.EqualsButton, new System.Windows.Input.MouseButtonEventHandler(this.RouteButtonClick), 609, 633);
                    global::Geometry.VectorFontLoader.BindMouseEnter(this.EqualsButton, new System.Windows.Input.MouseEventHandler(this.ShowResultLabel), 818, 870);
                    global::Geometry.ToolpathSimulator.BindMouseLeave(this.EqualsButton, new System.Windows.Input.MouseEventHandler(this.HideResultPanel), 674, 764);
                    return;
                // PlusButton pairs with OnPreviousClicked, and in the next two cases MinusButton
                // pairs with OnNextClicked and ActionButton with OnRepeatClicked. Changing which
                // method a button triggers means editing only its AddPreviewMouseDown line; the
                // shared release and hover delegates stay as they are.
                case 9:
                    this.PlusButton = (System.Windows.Controls.Button)target;
                    global::Geometry.LabeledItem.AddPreviewMouseDown(this.PlusButton, new System.Windows.Input.MouseButtonEventHandler(this.OnPreviousClicked), 813, 885);
                    global::Geometry.HighResolutionTimer.AttachPreviewMouseUp(this.PlusButton, new System.Windows.Input.MouseButtonEventHandler(this.RouteButtonClick), 817, 809);
                    global::Geometry.VectorFontLoader.BindMouseEnter(this.PlusButton, new System.Windows.Input.MouseEventHandler(this.ShowResultLabel), 460, 408);
                    global::Geometry.ToolpathSimulator.BindMouseLeave(this.PlusButton, new System.Windows.Input.MouseEventHandler(this.HideResultPanel), 413, 451);
                    return;
                case 10:
                    this.MinusButton = (System.Windows.Controls.Button)target;
                    global::Geometry.LabeledItem.AddPreviewMouseDown(this.MinusButton, new System.Windows.Input.MouseButtonEventHandler(this.OnNextClicked), 803, 891);
                    global::Geometry.HighResolutionTimer.AttachPreviewMouseUp(this.MinusButton, new System.Windows.Input.MouseButtonEventHandler(this.RouteButtonClick), 199, 223);
                    global::Geometry.VectorFontLoader.BindMouseEnter(this.MinusButton, new System.Windows.Input.MouseEventHandler(this.ShowResultLabel), 499, 423);
                    global::Geometry.ToolpathSimulator.BindMouseLeave(this.MinusButton, new System.Windows.Input.MouseEventHandler(this.HideResultPanel), 1022, 928);
                    return;
                case 11:
                    this.ActionButton = (System.Windows.Controls.Button)target;
                    global::Geometry.LabeledItem.AddPreviewMouseDown(this.ActionButton, new System.Windows.Input.MouseButtonEventHandler(this.OnRepeatClicked), 371, 299);
                    global::Geometry.HighResolutionTimer.AttachPreviewMouseUp(this.ActionButton, new System.Windows.Input.MouseButtonEventHandler(this.RouteButtonClick), 819, 811);
                    global::Geometry.VectorFontLoader.BindMouseEnter(this.ActionButton, new System.Windows.Input.MouseEventHandler(this.ShowResultLabel), 407, 451);
                    global::Geometry.ToolpathSimulator.BindMouseLeave(this.ActionButton, new System.Windows.Input.MouseEventHandler(this.HideResultPanel), 982, 904);
                    return;
                // CloseButton's press delegate is OnShuffleClicked, which completes the six-button
                // group. Like the others in the group, it is stored in its field before any helper
                // receives it.
                case 12:
                    this.CloseButton = (System.Windows.Controls.Button)target;
                    global::Geometry.LabeledItem.AddPreviewMouseDown(this.CloseButton, new System.Windows.Input.MouseButtonEventHandler(this.OnShuffleClicked), 878, 822);
                    global::Geometry.HighResolutionTimer.AttachPreviewMouseUp(this.CloseButton, new System.Windows.Input.MouseButtonEventHandler(this.RouteButtonClick), 269, 277);
                    global::Geometry.VectorFontLoader.BindMouseEnter(this.CloseButton, new System.Windows.Input.MouseEventHandler(this.ShowResultLabel), 42, 126);
                    global::Geometry.ToolpathSimulator.BindMouseLeave(this.CloseButton, new System.Windows.Input.MouseEventHandler(this.HideResultPanel), 951, 1001);
                    return;
                // Ids 13 through 37 only capture references: each target is cast and stored, with
                // no handlers. Each cast fixes the element type the markup must declare for that
                // id; a Border placed where a TextBlock is expected would throw here during
                // loading.
                case 13:
                    this.Meter = (global::Geometry.ToolTipSlider)target;
                    return;
                case 14:
                    this.DetailGrid = (System.Windows.Controls.Grid)target;
                    return;
                case 15:
                    this.ResultLabel = (System.Windows.Controls.Label)target;
                    return;
                case 16:
                    this.TitleBorder = (System.Windows.Controls.Border)target;
                    return;
                case 17:
                    this.FrameBorder = (System.Windows.Controls.Border)target;
                    return;
                case 18:
                    this.FrameLabel = (System.Windows.Controls.TextBlock)target;
                    return;
                case 19:
                    this.FrameValue = (System.Windows.Controls.TextBlock)target;
                    return;
                case 20:
                    this.TimeBorder = (System.Windows.Controls.Border)target;
                    return;
                case 21:
                    this.TimeLabel = (System.Windows.Controls.TextBlock)target;
                    return;
                case 22:
                    this.TimeValue = (System.Windows.Controls.TextBlock)target;
                    return;
                // The duration, size and depth groups give their label, border and value ids in
                // varying order. Only the pairing of each id with its field matters, so
                // renumbering one here without changing the markup would leave another field
                // holding the wrong element or throw on the cast.
                case 23:
                    this.DurationLabel = (System.Windows.Controls.TextBlock)target;
                    return;
                case 24:
                    this.DurationBorder = (System.Windows.Controls.Border)target;
                    return;
                case 25:
                    this.DurationValue = (System.Windows.Controls.TextBlock)target;
                    return;
                case 26:
                    this.SizeLabel = (System.Windows.Controls.TextBlock)target;
                    return;
                case 27:
                    this.SizeBorder = (System.Windows.Controls.Border)target;
                    return;
                case 28:
                    this.SizeValue = (System.Windows.Controls.TextBlock)target;
                    return;
                case 29:
                    this.WidthLabel = (System.Windows.Controls.TextBlock)target;
                    return;
                case 30:
                    this.WidthValue = (System.Windows.Controls.TextBlock)target;
                    return;
                case 31:
                    this.HeightLabel = (System.Windows.Controls.TextBlock)target;
                    return;
                case 32:
                    this.HeightValue = (System.Windows.Controls.TextBlock)target;
                    return;
                case 33:
                    this.DepthLabel = (System.Windows.Controls.TextBlock)target;
                    return;
                case 34:
                    this.DepthValue = (System.Windows.Controls.TextBlock)target;
                    return;
                case 35:
                    this.DepthBorder = (System.Windows.Controls.Border)target;
                    return;
                case 36:
                    this.RateLabel = (System.Windows.Controls.TextBlock)target;
                    return;
                case 37:
                    this.RateValue = (System.Windows.Controls.TextBlock)target;
                    return;
                // Text inputs receive two delegates: a key handler through
                // CurvePathBuilder.AttachKeyUp and a focus-loss handler through
                // ZoomPanel.SetLostFocusHandler. Each box has its own pair, so RateInput is
                // handled by HandleFirstBoxKeyDown and HandleClearClick, not by any other box's
                // methods.
                case 38:
                    this.RateInput = (System.Windows.Controls.TextBox)target;
                    global::Geometry.CurvePathBuilder.AttachKeyUp(this.RateInput, new System.Windows.Input.KeyEventHandler(this.HandleFirstBoxKeyDown), 524, 563);
                    global::Geometry.ZoomPanel.SetLostFocusHandler(this.RateInput, new System.Windows.RoutedEventHandler(this.HandleClearClick), 412, 506);
                    return;
                case 39:
                    this.StartLabel = (System.Windows.Controls.TextBlock)target;
                    return;
                // StartInput uses the same two helpers, with HandleSecondBoxKeyDown and
                // HandleSecondClick as its pair.
                case 40:
                    this.StartInput = (System.Windows.Controls.TextBox)target;
                    global::Geometry.CurvePathBuilder.AttachKeyUp(this.StartInput, new System.Windows.Input.KeyEventHandler(this.HandleSecondBoxKeyDown), 224, 223);
                    global::Geometry.ZoomPanel.SetLostFocusHandler(this.StartInput, new System.Windows.RoutedEventHandler(this.HandleSecondClick), 852, 818);
                    return;
                case 41:
                    this.EndLabel = (System.Windows.Controls.TextBlock)target;
                    return;
                // EndInput completes the set of three boxes, using HandleThirdBoxKeyDown and
                // HandleThirdClick.
                case 42:
                    this.EndInput = (System.Windows.Controls.TextBox)target;
                    global::Geometry.CurvePathBuilder.AttachKeyUp(this.EndInput, new System.Windows.Input.KeyEventHandler(this.HandleThirdBoxKeyDown), 269, 306);
                    global::Geometry.ZoomPanel.SetLostFocusHandler(this.EndInput, new System.Windows.RoutedEventHandler(this.HandleThirdClick), 837, 803);
                    return;
                case 43:
                    this.RangeBorder = (System.Windows.Controls.Border)target;
                    return;
                case 44:
                    this.RangeLabel = (System.Windows.Controls.TextBlock)target;
                    return;
                case 45:
                    this.RangeValue = (System.Windows.Controls.TextBlock)target;
                    return;
                case 46:
                    this.NoteLabel = (System.Windows.Controls.TextBlock)target;
                    return;
                case 47:
                    this.NoteValue = (System.Windows.Controls.TextBlock)target;
                    return;
                case 48:
                    this.QualityLabel = (System.Windows.Controls.TextBlock)target;
                    return;
                case 49:
                    this.QualityValue = (System.Windows.Controls.TextBlock)target;
                    return;
                case 50:
                    this.FormatLabel = (System.Windows.Controls.TextBlock)target;
                    return;
                case 51:
                    this.FormatBorder = (System.Windows.Controls.Border)target;
                    return;
                case 52:
                    this.FormatValue = (System.Windows.Controls.TextBlock)target;
                    return;
                case 53:
                    this.CodecLabel = (System.Windows.Controls.TextBlock)target;
                    return;
                case 54:
                    this.CodecValue = (System.Windows.Controls.TextBlock)target;
                    return;
                case 55:
                    this.BitrateLabel = (System.Windows.Controls.TextBlock)target;
                    return;
                case 56:
                    this.BitrateValue = (System.Windows.Controls.TextBlock)target;
                    return;
                case 57:
                    this.StatusLabel = (System.Windows.Controls.TextBlock)target;
                    return;
                case 58:
                    this.StatusValue = (System.Windows.Controls.TextBlock)target;
                    return;
                case 59:
                    this.StatusBorder = (System.Windows.Controls.Border)target;
                    return;
                // ItemCollector has no namespace qualifier, so it resolves to a type visible from
                // the Geometry namespace or its using directives. Ids 60 to 63 each fill a
                // separate field, and no handlers are attached to them.
                case 60:
                    this.ChannelOne = (ItemCollector)target;
                    return;
                case 61:
                    this.ChannelTwo = (ItemCollector)target;
                    return;
                case 62:
                    this.ChannelThree = (ItemCollector)target;
                    return;
                case 63:
                    this.ChannelFour = (ItemCollector)target;
                    return;
                case 64:
                    this.ChannelBorder = (System.Windows.Controls.Border)target;
                    return;
                case 65:
                    this.ChannelLabel = (System.Windows.Controls.TextBlock)target;
                    return;
                case 66:
                    this.ChannelValue = (System.Windows.Controls.TextBlock)target;
                    return;
                // Ids 67, 69 and 71 reuse the key and focus-loss helper pairing of the rate, start
                // and end boxes. GainInput goes to HandleOpacityKeyDown and LoadOpacity,
                // OffsetInput to HandleHeightKeyDown and LoadHeight, and PanInput to
                // HandleWidthKeyDown and LoadWidth.
                case 67:
                    this.GainInput = (System.Windows.Controls.TextBox)target;
                    global::Geometry.CurvePathBuilder.AttachKeyUp(this.GainInput, new System.Windows.Input.KeyEventHandler(this.HandleOpacityKeyDown), 947, 908);
                    global::Geometry.ZoomPanel.SetLostFocusHandler(this.GainInput, new System.Windows.RoutedEventHandler(this.LoadOpacity), 772, 866);
                    return;
                case 68:
                    this.GainLabel = (System.Windows.Controls.TextBlock)target;
                    return;
                case 69:
                    this.OffsetInput = (System.Windows.Controls.TextBox)target;
                    global::Geometry.CurvePathBuilder.AttachKeyUp(this.OffsetInput, new System.Windows.Input.KeyEventHandler(this.HandleHeightKeyDown), 303, 272);
                    global::Geometry.ZoomPanel.SetLostFocusHandler(this.OffsetInput, new System.Windows.RoutedEventHandler(this.LoadHeight), 392, 494);
                    return;
                case 70:
                    this.OffsetLabel = (System.Windows.Controls.TextBlock)target;
                    return;
                case 71:
                    this.PanInput = (System.Windows.Controls.TextBox)target;
                    global::Geometry.CurvePathBuilder.AttachKeyUp(this.PanInput, new System.Windows.Input.KeyEventHandler(this.HandleWidthKeyDown), 906, 949);
                    global::Geometry.ZoomPanel.SetLostFocusHandler(this.PanInput, new System.Windows.RoutedEventHandler(this.LoadWidth), 688, 726);
                    return;
                case 72:
                    this.PanBorder = (System.Windows.Controls.Border)target;
                    return;
                case 73:
                    this.PanLabel = (System.Windows.Controls.TextBlock)target;
                    return;
                case 74:
                    this.PanValue = (System.Windows.Controls.TextBlock)target;
                    return;
                // The three boxes at ids 75, 77 and 79 send focus loss to EvaluateFirstOperand,
                // EvaluateSecondOperand and EvaluateThirdOperand in that order. Each box keeps its
                // own key handler, passed through the same CurvePathBuilder helper.
                case 75:
                    this.FirstInputBox = (System.Windows.Controls.TextBox)target;
                    global::Geometry.CurvePathBuilder.AttachKeyUp(this.FirstInputBox, new System.Windows.Input.KeyEventHandler(this.HandleDepthKeyDown), 619, 596);
                    global::Geometry.ZoomPanel.SetLostFocusHandler(this.FirstInputBox, new System.Windows.RoutedEventHandler(this.EvaluateFirstOperand), 234, 140);
                    return;
                case 76:
                    this.LimitLabel = (System.Windows.Controls.TextBlock)target;
                    return;
                case 77:
                    this.FilterInput = (System.Windows.Controls.TextBox)target;
                    global::Geometry.CurvePathBuilder.AttachKeyUp(this.FilterInput, new System.Windows.Input.KeyEventHandler(this.HandleFirstKeyDown), 175, 144);
                    global::Geometry.ZoomPanel.SetLostFocusHandler(this.FilterInput, new System.Windows.RoutedEventHandler(this.EvaluateSecondOperand), 690, 724);
                    return;
                case 78:
                    this.FilterLabel = (System.Windows.Controls.TextBlock)target;
                    return;
                case 79:
                    this.FilterValueInput = (System.Windows.Controls.TextBox)target;
                    global::Geometry.CurvePathBuilder.AttachKeyUp(this.FilterValueInput, new System.Windows.Input.KeyEventHandler(this.HandleSecondKeyDown), 606, 609);
                    global::Geometry.ZoomPanel.SetLostFocusHandler(this.FilterValueInput, new System.Windows.RoutedEventHandler(this.EvaluateThirdOperand), 676, 706);
                    return;
                // Unlike the buttons, this border receives HandleMouseEnter and HandleMouseLeave
                // instead of the shared ShowResultLabel and HideResultPanel pair. Hovering over
                // the filter area therefore runs its own methods.
                case 80:
                    this.FilterBorder = (System.Windows.Controls.Border)target;
                    global::Geometry.VectorFontLoader.BindMouseEnter(this.FilterBorder, new System.Windows.Input.MouseEventHandler(this.HandleMouseEnter), 406, 450);
                    global::Geometry.ToolpathSimulator.BindMouseLeave(this.FilterBorder, new System.Windows.Input.MouseEventHandler(this.HandleMouseLeave), 675, 765);
                    return;
                case 81:
                    this.FilterPanel = (System.Windows.Controls.WrapPanel)target;
                    return;
                // Ids 82 through 93 each get a click delegate through FontPopup.BindClick and the
                // shared enter and leave pair through the VectorFontLoader and ToolpathSimulator
                // helpers. The toggles at 90 to 92 use the same click helper as the plain buttons,
                // since Button and ToggleButton both derive from ButtonBase and raise Click.
                case 82:
                    this.ApplyButton = (System.Windows.Controls.Button)target;
                    global::Geometry.FontPopup.BindClick(this.ApplyButton, new System.Windows.RoutedEventHandler(this.StartWorkerClick), 377, 313);
                    global::Geometry.VectorFontLoader.BindMouseEnter(this.ApplyButton, new System.Windows.Input.MouseEventHandler(this.ShowResultLabel), 411, 463);
                    global::Geometry.ToolpathSimulator.BindMouseLeave(this.ApplyButton, new System.Windows.Input.MouseEventHandler(this.HideResultPanel), 945, 1007);
                    return;
                case 83:
                    this.MemoryClearButton = (System.Windows.Controls.Button)target;
                    global::Geometry.FontPopup.BindClick(this.MemoryClearButton, new System.Windows.RoutedEventHandler(this.OnResetClick), 977, 913);
                    global::Geometry.VectorFontLoader.BindMouseEnter(this.MemoryClearButton, new System.Windows.Input.MouseEventHandler(this.ShowResultLabel), 926, 970);
                    global::Geometry.ToolpathSimulator.BindMouseLeave(this.MemoryClearButton, new System.Windows.Input.MouseEventHandler(this.HideResultPanel), 327, 281);
                    return;
                case 84:
                    this.MemoryRecallButton = (System.Windows.Controls.Button)target;
                    global::Geometry.FontPopup.BindClick(this.MemoryRecallButton, new System.Windows.RoutedEventHandler(this.OnCancelClick), 956, 1020);
                    global::Geometry.VectorFontLoader.BindMouseEnter(this.MemoryRecallButton, new System.Windows.Input.MouseEventHandler(this.ShowResultLabel), 437, 481);
                    global::Geometry.ToolpathSimulator.BindMouseLeave(this.MemoryRecallButton, new System.Windows.Input.MouseEventHandler(this.HideResultPanel), 111, 49);
                    return;
                case 85:
                    this.MemoryStoreButton = (System.Windows.Controls.Button)target;
                    global::Geometry.FontPopup.BindClick(this.MemoryStoreButton, new System.Windows.RoutedEventHandler(this.OnRefreshClick), 314, 378);
                    global::Geometry.VectorFontLoader.BindMouseEnter(this.MemoryStoreButton, new System.Windows.Input.MouseEventHandler(this.ShowResultLabel), 393, 477);
                    global::Geometry.ToolpathSimulator.BindMouseLeave(this.MemoryStoreButton, new System.Windows.Input.MouseEventHandler(this.HideResultPanel), 625, 559);
                    return;
                case 86:
                    this.PercentButton = (System.Windows.Controls.Button)target;
                    global::Geometry.FontPopup.BindClick(this.PercentButton, new System.Windows.RoutedEventHandler(this.OnSaveClick), 817, 881);
                    global::Geometry.VectorFontLoader.BindMouseEnter(this.PercentButton, new System.Windows.Input.MouseEventHandler(this.ShowResultLabel), 757, 673);
                    global::Geometry.ToolpathSimulator.BindMouseLeave(this.PercentButton, new System.Windows.Input.MouseEventHandler(this.HideResultPanel), 139, 213);
                    return;
                case 87:
                    this.OpenButton = (System.Windows.Controls.Button)target;
                    global::Geometry.FontPopup.BindClick(this.OpenButton, new System.Windows.RoutedEventHandler(this.HandleStart), 178, 242);
                    global::Geometry.VectorFontLoader.BindMouseEnter(this.OpenButton, new System.Windows.Input.MouseEventHandler(this.ShowResultLabel), 385, 469);
                    global::Geometry.ToolpathSimulator.BindMouseLeave(this.OpenButton, new System.Windows.Input.MouseEventHandler(this.HideResultPanel), 989, 899);
                    return;
                // As a traced example, Connect(88, element) casts the element to Button and stores
                // it in BrowseButton. It then hands HandleThreeToggle, ShowResultLabel and
                // HideResultPanel to the three helpers and returns.
                case 88:
                    this.BrowseButton = (System.Windows.Controls.Button)target;
                    global::Geometry.FontPopup.BindClick(this.BrowseButton, new System.Windows.RoutedEventHandler(this.HandleThreeToggle), 405, 469);
                    global::Geometry.VectorFontLoader.BindMouseEnter(this.BrowseButton, new System.Windows.Input.MouseEventHandler(this.ShowResultLabel), 1000, 956);
                    global::Geometry.ToolpathSimulator.BindMouseLeave(this.BrowseButton, new System.Windows.Input.MouseEventHandler(this.HideResultPanel), 893, 803);
                    return;
                case 89:
                    this.NegateButton = (System.Windows.Controls.Button)target;
                    global::Geometry.FontPopup.BindClick(this.NegateButton, new System.Windows.RoutedEventHandler(this.ApplyStateChanges), 711, 647);
                    global::Geometry.VectorFontLoader.BindMouseEnter(this.NegateButton, new System.Windows.Input.MouseEventHandler(this.ShowResultLabel), 109, 57);
                    global::Geometry.ToolpathSimulator.BindMouseLeave(this.NegateButton, new System.Windows.Input.MouseEventHandler(this.HideResultPanel), 410, 452);
                    return;
                // For GridToggle, DegreeToggle and MuteToggle, the methods HandleAutoToggle,
                // HandleLockToggle and HandleExpandToggle receive ToggleButton senders, even
                // though they go through the same click helper as the plain buttons.
                case 90:
                    this.GridToggle = (System.Windows.Controls.Primitives.ToggleButton)target;
                    global::Geometry.FontPopup.BindClick(this.GridToggle, new System.Windows.RoutedEventHandler(this.HandleAutoToggle), 317, 381);
                    global::Geometry.VectorFontLoader.BindMouseEnter(this.GridToggle, new System.Windows.Input.MouseEventHandler(this.ShowResultLabel), 834, 790);
                    global::Geometry.ToolpathSimulator.BindMouseLeave(this.GridToggle, new System.Windows.Input.MouseEventHandler(this.HideResultPanel), 403, 461);
                    return;
                case 91:
                    this.DegreeToggle = (System.Windows.Controls.Primitives.ToggleButton)target;
                    global::Geometry.FontPopup.BindClick(this.DegreeToggle, new System.Windows.RoutedEventHandler(this.HandleLockToggle), 136, 200);
                    global::Geometry.VectorFontLoader.BindMouseEnter(this.DegreeToggle, new System.Windows.Input.MouseEventHandler(this.ShowResultLabel), 644, 720);
                    global::Geometry.ToolpathSimulator.BindMouseLeave(this.DegreeToggle, new System.Windows.Input.MouseEventHandler(this.HideResultPanel), 741, 699);
                    return;
                case 92:
                    this.MuteToggle = (System.Windows.Controls.Primitives.ToggleButton)target;
                    global::Geometry.FontPopup.BindClick(this.MuteToggle, new System.Windows.RoutedEventHandler(this.HandleExpandToggle), 375, 311);
                    global::Geometry.VectorFontLoader.BindMouseEnter(this.MuteToggle, new System.Windows.Input.MouseEventHandler(this.ShowResultLabel), 201, 157);
                    global::Geometry.ToolpathSimulator.BindMouseLeave(this.MuteToggle, new System.Windows.Input.MouseEventHandler(this.HideResultPanel), 886, 808);
                    return;
                case 93:
                    this.BackspaceButton = (System.Windows.Controls.Button)target;
                    global::Geometry.FontPopup.BindClick(this.BackspaceButton, new System.Windows.RoutedEventHandler(this.HandleOneToggle), 390, 454);
                    global::Geometry.VectorFontLoader.BindMouseEnter(this.BackspaceButton, new System.Windows.Input.MouseEventHandler(this.ShowResultLabel), 574, 618);
                    global::Geometry.ToolpathSimulator.BindMouseLeave(this.BackspaceButton, new System.Windows.Input.MouseEventHandler(this.HideResultPanel), 112, 46);
                    return;
                // ClearEntryButton switches style partway through. Its click delegate still goes
                // through FontPopup.BindClick, but the enter and leave delegates are added with +=
                // directly on the button's own events. A direct += is a plain multicast addition,
                // so connecting this id a second time would run each hover method twice per event.
                case 94:
                    this.ClearEntryButton = (System.Windows.Controls.Button)target;
                    global::Geometry.FontPopup.BindClick(this.ClearEntryButton, new System.Windows.RoutedEventHandler(this.HandleTwoToggle), 490, 426);
                    this.ClearEntryButton.MouseEnter += new System.Windows.Input.MouseEventHandler(this.ShowResultLabel);
                    this.ClearEntryButton.MouseLeave += new System.Windows.Input.MouseEventHandler(this.HideResultPanel);
                    return;
                // Ids 95, 96 and 100 capture wrap panels only. No handlers are registered on them
                // here.
                case 95:
                    this.ButtonPanel = (System.Windows.Controls.WrapPanel)target;
                    return;
                case 96:
                    this.BottomPanel = (System.Windows.Controls.WrapPanel)target;
                    return;
                // From here on, every registration is a direct += on the element's own Click,
                // MouseEnter and MouseLeave events, with no helper and no integers. The hover pair
                // is the same ShowResultLabel and HideResultPanel used by the helper-wired
                // buttons, so both styles reach the same methods.
                case 97:
                    this.KeypadButton01 = (System.Windows.Controls.Button)target;
                    this.KeypadButton01.Click += new System.Windows.RoutedEventHandler(this.HandleFourToggle);
                    this.KeypadButton01.MouseEnter += new System.Windows.Input.MouseEventHandler(this.ShowResultLabel);
                    this.KeypadButton01.MouseLeave += new System.Windows.Input.MouseEventHandler(this.HideResultPanel);
                    return;
                case 98:
                    this.KeypadButton02 = (System.Windows.Controls.Button)target;
                    this.KeypadButton02.Click += new System.Windows.RoutedEventHandler(this.HandleFiveToggle);
                    this.KeypadButton02.MouseEnter += new System.Windows.Input.MouseEventHandler(this.ShowResultLabel);
                    this.KeypadButton02.MouseLeave += new System.Windows.Input.MouseEventHandler(this.HideResultPanel);
                    return;
                // FitButton's click goes to HandleSixToggle, continuing the numbered sequence that
                // HandleFourToggle and HandleFiveToggle started on the two keypad buttons above.
                case 99:
                    this.FitButton = (System.Windows.Controls.Button)target;
                    this.FitButton.Click += new System.Windows.RoutedEventHandler(this.HandleSixToggle);
                    this.FitButton.MouseEnter += new System.Windows.Input.MouseEventHandler(this.ShowResultLabel);
                    this.FitButton.MouseLeave += new System.Windows.Input.MouseEventHandler(this.HideResultPanel);
                    return;
                case 100:
                    this.ZoomPanel = (System.Windows.Controls.WrapPanel)target;
                    return;
                // ToggleButton flips IsChecked before raising Click. OnOptionAChecked and the
                // three option handlers that follow therefore see the new checked state when they
                // run.
                case 101:
                    this.KeypadToggle01 = (System.Windows.Controls.Primitives.ToggleButton)target;
                    this.KeypadToggle01.Click += new System.Windows.RoutedEventHandler(this.OnOptionAChecked);
                    this.KeypadToggle01.MouseEnter += new System.Windows.Input.MouseEventHandler(this.ShowResultLabel);
                    this.KeypadToggle01.MouseLeave += new System.Windows.Input.MouseEventHandler(this.HideResultPanel);
                    return;
                case 102:
                    this.KeypadToggle02 = (System.Windows.Controls.Primitives.ToggleButton)target;
                    this.KeypadToggle02.Click += new System.Windows.RoutedEventHandler(this.OnOptionBChecked);
                    this.KeypadToggle02.MouseEnter += new System.Windows.Input.MouseEventHandler(this.ShowResultLabel);
                    this.KeypadToggle02.MouseLeave += new System.Windows.Input.MouseEventHandler(this.HideResultPanel);
                    return;
                case 103:
                    this.GuideToggle = (System.Windows.Controls.Primitives.ToggleButton)target;
                    this.GuideToggle.Click += new System.Windows.RoutedEventHandler(this.OnOptionCChecked);
                    this.GuideToggle.MouseEnter += new System.Windows.Input.MouseEventHandler(this.ShowResultLabel);
                    this.GuideToggle.MouseLeave += new System.Windows.Input.MouseEventHandler(this.HideResultPanel);
                    return;
                case 104:
                    this.KeypadToggle04 = (System.Windows.Controls.Primitives.ToggleButton)target;
                    this.KeypadToggle04.Click += new System.Windows.RoutedEventHandler(this.OnOptionDChecked);
                    this.KeypadToggle04.MouseEnter += new System.Windows.Input.MouseEventHandler(this.ShowResultLabel);
                    this.KeypadToggle04.MouseLeave += new System.Windows.Input.MouseEventHandler(this.HideResultPanel);
                    return;
                // KeypadButton04 routes its click to OpenDetailWindow and KeypadButton05 to
                // OnReloadClick. Both still share the common hover pair.
                case 105:
                    this.KeypadButton04 = (System.Windows.Controls.Button)target;
                    this.KeypadButton04.Click += new System.Windows.RoutedEventHandler(this.OpenDetailWindow);
                    this.KeypadButton04.MouseEnter += new System.Windows.Input.MouseEventHandler(this.ShowResultLabel);
                    this.KeypadButton04.MouseLeave += new System.Windows.Input.MouseEventHandler(this.HideResultPanel);
                    return;
                case 106:
                    this.KeypadButton05 = (System.Windows.Controls.Button)target;
                    this.KeypadButton05.Click += new System.Windows.RoutedEventHandler(this.OnReloadClick);
                    this.KeypadButton05.MouseEnter += new System.Windows.Input.MouseEventHandler(this.ShowResultLabel);
                    this.KeypadButton05.MouseLeave += new System.Windows.Input.MouseEventHandler(this.HideResultPanel);
                    return;
                // ExitButton's Click runs ResetCalculator, the last handler wired in this switch.
                case 107:
                    this.ExitButton = (System.Windows.Controls.Button)target;
                    this.ExitButton.Click += new System.Windows.RoutedEventHandler(this.ResetCalculator);
                    this.ExitButton.MouseEnter += new System.Windows.Input.MouseEventHandler(this.ShowResultLabel);
                    this.ExitButton.MouseLeave += new System.Windows.Input.MouseEventHandler(this.HideResultPanel);
                    return;
            }
            // This line runs only when connectionId matches none of the cases from 1 to 107,
            // because every case returns. Such an id leaves target unstored and sets isBusy to
            // true, while a known id never changes isBusy in this method.
            this.isBusy = true;
        }
    }
}
