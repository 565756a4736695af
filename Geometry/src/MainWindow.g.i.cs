#pragma warning disable 1591

namespace Geometry {
    
    
    public partial class FilterPanel : global::System.Windows.Controls.ContentControl, global::System.Windows.Markup.IComponentConnector {
        
        void global::System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId) {
            case 1:
            StatusPanel.AddGotFocusHandler(((global::Geometry.FilterPanel)(target)), new System.Windows.RoutedEventHandler(this.UpdateFocusState), 550, 636);
            return;
            case 2:
            this.rootGrid = ((System.Windows.Controls.Grid)(target));
            GradientSeries.AttachMouseEnter(this.rootGrid, new System.Windows.Input.MouseEventHandler(this.OnMouseMoveIgnored), 599, 576);
            return;
            case 3:
            this.contentRow = ((System.Windows.Controls.RowDefinition)(target));
            return;
            case 4:
            this.toolbar = ((MarqueeControl)(target));
            return;
            case 5:
            this.ExpandToggle = ((System.Windows.Controls.Primitives.ToggleButton)(target));
            PointList.AttachClick(this.ExpandToggle, new System.Windows.RoutedEventHandler(this.OnToggleClicked), 650, 747);
            GradientSeries.AttachMouseEnter(this.ExpandToggle, new System.Windows.Input.MouseEventHandler(this.UpdateSelectedPreset), 267, 284);
            MillToolpath.AttachMouseLeave(this.ExpandToggle, new System.Windows.Input.MouseEventHandler(this.HidePopup), 690, 668);
            return;
            case 6:
            this.ItemsPanel = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 7:
            this.PresetButtonOne = ((System.Windows.Controls.Button)(target));
            ViewportController.AttachPreviewMouseDown(this.PresetButtonOne, new System.Windows.Input.MouseButtonEventHandler(this.OnPauseClicked), 220, 213);
            ClusterBuilder.AttachPreviewMouseUp(this.PresetButtonOne, new System.Windows.Input.MouseButtonEventHandler(this.RouteButtonClick), 260, 292);
            GradientSeries.AttachMouseEnter(this.PresetButtonOne, new System.Windows.Input.MouseEventHandler(this.UpdateSelectedPreset), 50, 37);
            MillToolpath.AttachMouseLeave(this.PresetButtonOne, new System.Windows.Input.MouseEventHandler(this.HidePopup), 236, 194);
            return;
            case 8:
            this.PresetButtonTwo = ((System.Windows.Controls.Button)(target));
            ViewportController.AttachPreviewMouseDown(this.PresetButtonTwo, new System.Windows.Input.MouseButtonEventHandler(this.OnPlayClicked), 535, 542);
            ClusterBuilder.AttachPreviewMouseUp(this.PresetButtonTwo, new System.Windows.Input.MouseButtonEventHandler(this.RouteButtonClick), 927, 959);
            GradientSeries.AttachMouseEnter(this.PresetButtonTwo, new System.Windows.Input.MouseEventHandler(this.UpdateSelectedPreset), 728, 719);
            MillToolpath.AttachMouseLeave(this.PresetButtonTwo, new System.Windows.Input.MouseEventHandler(this.HidePopup), 552, 518);
            return;
            case 9:
            this.stopButton = ((System.Windows.Controls.Button)(target));
            ViewportController.AttachPreviewMouseDown(this.stopButton, new System.Windows.Input.MouseButtonEventHandler(this.OnRewindClicked), 840, 833);
            ClusterBuilder.AttachPreviewMouseUp(this.stopButton, new System.Windows.Input.MouseButtonEventHandler(this.RouteButtonClick), 861, 893);
            GradientSeries.AttachMouseEnter(this.stopButton, new System.Windows.Input.MouseEventHandler(this.UpdateSelectedPreset), 818, 805);
            MillToolpath.AttachMouseLeave(this.stopButton, new System.Windows.Input.MouseEventHandler(this.HidePopup), 516, 554);
            return;
            case 10:
            this.PresetButtonFour = ((System.Windows.Controls.Button)(target));
            ViewportController.AttachPreviewMouseDown(this.PresetButtonFour, new System.Windows.Input.MouseButtonEventHandler(this.OnStopClicked), 480, 489);
            ClusterBuilder.AttachPreviewMouseUp(this.PresetButtonFour, new System.Windows.Input.MouseButtonEventHandler(this.RouteButtonClick), 910, 942);
            GradientSeries.AttachMouseEnter(this.PresetButtonFour, new System.Windows.Input.MouseEventHandler(this.UpdateSelectedPreset), 867, 884);
            MillToolpath.AttachMouseLeave(this.PresetButtonFour, new System.Windows.Input.MouseEventHandler(this.HidePopup), 721, 767);
            return;
            case 11:
            this.PresetButtonFive = ((System.Windows.Controls.Button)(target));
            ViewportController.AttachPreviewMouseDown(this.PresetButtonFive, new System.Windows.Input.MouseButtonEventHandler(this.OnFullscreenClicked), 1013, 1020);
            ClusterBuilder.AttachPreviewMouseUp(this.PresetButtonFive, new System.Windows.Input.MouseButtonEventHandler(this.RouteButtonClick), 452, 484);
            GradientSeries.AttachMouseEnter(this.PresetButtonFive, new System.Windows.Input.MouseEventHandler(this.UpdateSelectedPreset), 574, 553);
            MillToolpath.AttachMouseLeave(this.PresetButtonFive, new System.Windows.Input.MouseEventHandler(this.HidePopup), 119, 89);
            return;
            case 12:
            this.PresetButtonSix = ((System.Windows.Controls.Button)(target));
            ViewportController.AttachPreviewMouseDown(this.PresetButtonSix, new System.Windows.Input.MouseButtonEventHandler(this.OnForwardClicked), 465, 472);
            ClusterBuilder.AttachPreviewMouseUp(this.PresetButtonSix, new System.Windows.Input.MouseButtonEventHandler(this.RouteButtonClick), 372, 340);
            GradientSeries.AttachMouseEnter(this.PresetButtonSix, new System.Windows.Input.MouseEventHandler(this.UpdateSelectedPreset), 419, 436);
            MillToolpath.AttachMouseLeave(this.PresetButtonSix, new System.Windows.Input.MouseEventHandler(this.HidePopup), 171, 133);
            return;
            case 13:
            this.ProgressIndicator = ((LayoutSlot)(target));
            return;
            case 14:
            this.RootGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 15:
            this.StatusLabel = ((System.Windows.Controls.Label)(target));
            return;
            case 16:
            this.timeBorder = ((System.Windows.Controls.Border)(target));
            return;
            case 17:
            this.TitleBorder = ((System.Windows.Controls.Border)(target));
            return;
            case 18:
            this.elapsedText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 19:
            this.durationText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 20:
            this.DetailsBorder = ((System.Windows.Controls.Border)(target));
            return;
            case 21:
            this.seekText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 22:
            this.seekHintText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 23:
            this.StatusText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 24:
            this.FooterBorder = ((System.Windows.Controls.Border)(target));
            return;
            case 25:
            this.titleText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 26:
            this.artistText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 27:
            this.artistBorder = ((System.Windows.Controls.Border)(target));
            return;
            case 28:
            this.albumText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 29:
            this.genreText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 30:
            this.yearText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 31:
            this.ratingText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 32:
            this.trackText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 33:
            this.discText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 34:
            this.lengthText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 35:
            this.FrameBorder = ((System.Windows.Controls.Border)(target));
            return;
            case 36:
            this.pathLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 37:
            this.pathCaption = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 38:
            this.SearchBox = ((System.Windows.Controls.TextBox)(target));
            DrillToolpath.HookKeyEvents(this.SearchBox, new System.Windows.Input.KeyEventHandler(this.HandleFirstKeyDown), 965, 910);
            MainWindow2.SubscribeLostFocus(this.SearchBox, new System.Windows.RoutedEventHandler(HandleFirstLoaded), 351, 286);
            return;
            case 39:
            this.nameCaption = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 40:
            this.nameBox = ((System.Windows.Controls.TextBox)(target));
            DrillToolpath.HookKeyEvents(this.nameBox, new System.Windows.Input.KeyEventHandler(this.HandleSecondKeyDown), 881, 826);
            MainWindow2.SubscribeLostFocus(this.nameBox, new System.Windows.RoutedEventHandler(this.HandleSecondLoaded), 271, 334);
            return;
            case 41:
            this.sizeCaption = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 42:
            this.sizeBox = ((System.Windows.Controls.TextBox)(target));
            DrillToolpath.HookKeyEvents(this.sizeBox, new System.Windows.Input.KeyEventHandler(this.HandleThirdKeyDown), 221, 150);
            MainWindow2.SubscribeLostFocus(this.sizeBox, new System.Windows.RoutedEventHandler(this.HandleThirdLoaded), 183, 246);
            return;
            case 43:
            this.ActionsBorder = ((System.Windows.Controls.Border)(target));
            return;
            case 44:
            this.sizeText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 45:
            this.hashText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 46:
            this.codecText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 47:
            this.bitrateText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 48:
            this.channelsText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 49:
            this.sampleText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 50:
            this.formatText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 51:
            this.ContentBorder = ((System.Windows.Controls.Border)(target));
            return;
            case 52:
            this.layerText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 53:
            this.frameText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 54:
            this.fpsText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 55:
            this.ratioText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 56:
            this.infoTitleText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 57:
            this.infoBodyText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 58:
            this.infoFooterText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 59:
            this.RangeBorder = ((System.Windows.Controls.Border)(target));
            return;
            case 60:
            this.leftProgress = ((StatusIndicator)(target));
            return;
            case 61:
            this.rightProgress = ((StatusIndicator)(target));
            return;
            case 62:
            this.topProgress = ((StatusIndicator)(target));
            return;
            case 63:
            this.bottomProgress = ((StatusIndicator)(target));
            return;
            case 64:
            this.ValueBorder = ((System.Windows.Controls.Border)(target));
            return;
            case 65:
            this.progressText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 66:
            this.startLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 67:
            this.startBox = ((System.Windows.Controls.TextBox)(target));
            DrillToolpath.HookKeyEvents(this.startBox, new System.Windows.Input.KeyEventHandler(this.HandleFourthKeyDown), 499, 440);
            MainWindow2.SubscribeLostFocus(this.startBox, new System.Windows.RoutedEventHandler(this.CommitFourthText), 571, 634);
            return;
            case 68:
            this.endLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 69:
            this.InputBox = ((System.Windows.Controls.TextBox)(target));
            DrillToolpath.HookKeyEvents(this.InputBox, new System.Windows.Input.KeyEventHandler(this.HandleFifthKeyDown), 920, 979);
            MainWindow2.SubscribeLostFocus(this.InputBox, new System.Windows.RoutedEventHandler(this.CommitFifthText), 43, 106);
            return;
            case 70:
            this.stepLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 71:
            this.stepBox = ((System.Windows.Controls.TextBox)(target));
            DrillToolpath.HookKeyEvents(this.stepBox, new System.Windows.Input.KeyEventHandler(this.HandleSixthKeyDown), 327, 268);
            MainWindow2.SubscribeLostFocus(this.stepBox, new System.Windows.RoutedEventHandler(this.CommitSixthText), 353, 288);
            return;
            case 72:
            this.SearchBorder = ((System.Windows.Controls.Border)(target));
            return;
            case 73:
            this.rangeLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 74:
            this.rangeUnitLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 75:
            this.FirstValueBox = ((System.Windows.Controls.TextBox)(target));
            DrillToolpath.HookKeyEvents(this.FirstValueBox, new System.Windows.Input.KeyEventHandler(this.HandleSeventhKeyDown), 297, 354);
            MainWindow2.SubscribeLostFocus(this.FirstValueBox, new System.Windows.RoutedEventHandler(this.RecalculateFirstField), 346, 283);
            return;
            case 76:
            this.volumeLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 77:
            this.SecondValueBox = ((System.Windows.Controls.TextBox)(target));
            DrillToolpath.HookKeyEvents(this.SecondValueBox, new System.Windows.Input.KeyEventHandler(this.HandleFirstFieldKey), 479, 404);
            MainWindow2.SubscribeLostFocus(this.SecondValueBox, new System.Windows.RoutedEventHandler(this.RecalculateSecondField), 3, 66);
            return;
            case 78:
            this.balanceLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 79:
            this.ThirdValueBox = ((System.Windows.Controls.TextBox)(target));
            DrillToolpath.HookKeyEvents(this.ThirdValueBox, new System.Windows.Input.KeyEventHandler(this.HandleSecondFieldKey), 987, 912);
            MainWindow2.SubscribeLostFocus(this.ThirdValueBox, new System.Windows.RoutedEventHandler(this.RecalculateThirdField), 861, 796);
            return;
            case 80:
            this.balanceBorder = ((System.Windows.Controls.Border)(target));
            GradientSeries.AttachMouseEnter(this.balanceBorder, new System.Windows.Input.MouseEventHandler(this.OnPanelMouseDragIdle), 91, 76);
            MillToolpath.AttachMouseLeave(this.balanceBorder, new System.Windows.Input.MouseEventHandler(this.OnPanelMouseReleaseIdle), 290, 268);
            return;
            case 81:
            this.buttonWrap = ((System.Windows.Controls.WrapPanel)(target));
            return;
            case 82:
            this.KeyButtonOne = ((System.Windows.Controls.Button)(target));
            PointList.AttachClick(this.KeyButtonOne, new System.Windows.RoutedEventHandler(this.OnStartClicked), 1000, 905);
            GradientSeries.AttachMouseEnter(this.KeyButtonOne, new System.Windows.Input.MouseEventHandler(this.UpdateSelectedPreset), 107, 124);
            MillToolpath.AttachMouseLeave(this.KeyButtonOne, new System.Windows.Input.MouseEventHandler(this.HidePopup), 746, 708);
            return;
            case 83:
            this.ClearButton = ((System.Windows.Controls.Button)(target));
            PointList.AttachClick(this.ClearButton, new System.Windows.RoutedEventHandler(this.OnCancelClicked), 651, 746);
            GradientSeries.AttachMouseEnter(this.ClearButton, new System.Windows.Input.MouseEventHandler(this.UpdateSelectedPreset), 646, 657);
            MillToolpath.AttachMouseLeave(this.ClearButton, new System.Windows.Input.MouseEventHandler(this.HidePopup), 720, 766);
            return;
            case 84:
            this.KeyButtonThree = ((System.Windows.Controls.Button)(target));
            PointList.AttachClick(this.KeyButtonThree, new System.Windows.RoutedEventHandler(this.OnCloseClicked), 561, 592);
            GradientSeries.AttachMouseEnter(this.KeyButtonThree, new System.Windows.Input.MouseEventHandler(this.UpdateSelectedPreset), 146, 133);
            MillToolpath.AttachMouseLeave(this.KeyButtonThree, new System.Windows.Input.MouseEventHandler(this.HidePopup), 76, 98);
            return;
            case 85:
            this.resetButton = ((System.Windows.Controls.Button)(target));
            PointList.AttachClick(this.resetButton, new System.Windows.RoutedEventHandler(this.OnPauseClicked), 147, 242);
            GradientSeries.AttachMouseEnter(this.resetButton, new System.Windows.Input.MouseEventHandler(this.UpdateSelectedPreset), 225, 246);
            MillToolpath.AttachMouseLeave(this.resetButton, new System.Windows.Input.MouseEventHandler(this.HidePopup), 872, 838);
            return;
            case 86:
            this.ApplyButton = ((System.Windows.Controls.Button)(target));
            PointList.AttachClick(this.ApplyButton, new System.Windows.RoutedEventHandler(this.HandleCommitFirst), 865, 768);
            GradientSeries.AttachMouseEnter(this.ApplyButton, new System.Windows.Input.MouseEventHandler(this.UpdateSelectedPreset), 903, 912);
            MillToolpath.AttachMouseLeave(this.ApplyButton, new System.Windows.Input.MouseEventHandler(this.HidePopup), 294, 264);
            return;
            case 87:
            this.KeyButtonSix = ((System.Windows.Controls.Button)(target));
            PointList.AttachClick(this.KeyButtonSix, new System.Windows.RoutedEventHandler(this.HandleCommitSecond), 184, 217);
            GradientSeries.AttachMouseEnter(this.KeyButtonSix, new System.Windows.Input.MouseEventHandler(this.UpdateSelectedPreset), 46, 57);
            MillToolpath.AttachMouseLeave(this.KeyButtonSix, new System.Windows.Input.MouseEventHandler(this.HidePopup), 457, 487);
            return;
            case 88:
            this.exitButton = ((System.Windows.Controls.Button)(target));
            PointList.AttachClick(this.exitButton, new System.Windows.RoutedEventHandler(this.HandleChangedFirst), 330, 299);
            GradientSeries.AttachMouseEnter(this.exitButton, new System.Windows.Input.MouseEventHandler(this.UpdateSelectedPreset), 656, 647);
            MillToolpath.AttachMouseLeave(this.exitButton, new System.Windows.Input.MouseEventHandler(this.HidePopup), 361, 327);
            return;
            case 89:
            this.KeyButtonSeven = ((System.Windows.Controls.Button)(target));
            PointList.AttachClick(this.KeyButtonSeven, new System.Windows.RoutedEventHandler(this.OnStopClicked), 247, 150);
            GradientSeries.AttachMouseEnter(this.KeyButtonSeven, new System.Windows.Input.MouseEventHandler(this.UpdateSelectedPreset), 619, 636);
            MillToolpath.AttachMouseLeave(this.KeyButtonSeven, new System.Windows.Input.MouseEventHandler(this.HidePopup), 437, 411);
            return;
            case 90:
            this.FirstToggle = ((System.Windows.Controls.Primitives.ToggleButton)(target));
            PointList.AttachClick(this.FirstToggle, new System.Windows.RoutedEventHandler(this.HandleToggleFirst), 582, 551);
            GradientSeries.AttachMouseEnter(this.FirstToggle, new System.Windows.Input.MouseEventHandler(this.UpdateSelectedPreset), 513, 534);
            MillToolpath.AttachMouseLeave(this.FirstToggle, new System.Windows.Input.MouseEventHandler(this.HidePopup), 424, 390);
            return;
            case 91:
            this.OptionToggleTwo = ((System.Windows.Controls.Primitives.ToggleButton)(target));
            PointList.AttachClick(this.OptionToggleTwo, new System.Windows.RoutedEventHandler(this.HandleToggleSecond), 666, 763);
            GradientSeries.AttachMouseEnter(this.OptionToggleTwo, new System.Windows.Input.MouseEventHandler(this.UpdateSelectedPreset), 997, 1010);
            MillToolpath.AttachMouseLeave(this.OptionToggleTwo, new System.Windows.Input.MouseEventHandler(this.HidePopup), 571, 533);
            return;
            case 92:
            this.OptionToggleThree = ((System.Windows.Controls.Primitives.ToggleButton)(target));
            PointList.AttachClick(this.OptionToggleThree, new System.Windows.RoutedEventHandler(this.HandleToggleThird), 156, 253);
            GradientSeries.AttachMouseEnter(this.OptionToggleThree, new System.Windows.Input.MouseEventHandler(this.UpdateSelectedPreset), 627, 612);
            MillToolpath.AttachMouseLeave(this.OptionToggleThree, new System.Windows.Input.MouseEventHandler(this.HidePopup), 280, 310);
            return;
            case 93:
            this.FirstButton = ((System.Windows.Controls.Button)(target));
            PointList.AttachClick(this.FirstButton, new System.Windows.RoutedEventHandler(this.HandleChangedSecond), 128, 225);
            GradientSeries.AttachMouseEnter(this.FirstButton, new System.Windows.Input.MouseEventHandler(this.UpdateSelectedPreset), 194, 213);
            MillToolpath.AttachMouseLeave(this.FirstButton, new System.Windows.Input.MouseEventHandler(this.HidePopup), 858, 884);
            return;
            case 94:
            this.KeyButtonNine = ((System.Windows.Controls.Button)(target));
            PointList.AttachClick(this.KeyButtonNine, new System.Windows.RoutedEventHandler(this.HandleChangedThird), 629, 532);
            this.KeyButtonNine.MouseEnter += new System.Windows.Input.MouseEventHandler(this.UpdateSelectedPreset);
            this.KeyButtonNine.MouseLeave += new System.Windows.Input.MouseEventHandler(this.HidePopup);
            return;
            case 95:
            this.FirstWrapPanel = ((System.Windows.Controls.WrapPanel)(target));
            return;
            case 96:
            this.SecondWrapPanel = ((System.Windows.Controls.WrapPanel)(target));
            return;
            case 97:
            this.KeyButtonTen = ((System.Windows.Controls.Button)(target));
            this.KeyButtonTen.Click += new System.Windows.RoutedEventHandler(this.HandleCommitThird);
            this.KeyButtonTen.MouseEnter += new System.Windows.Input.MouseEventHandler(this.UpdateSelectedPreset);
            this.KeyButtonTen.MouseLeave += new System.Windows.Input.MouseEventHandler(this.HidePopup);
            return;
            case 98:
            this.KeyButtonEleven = ((System.Windows.Controls.Button)(target));
            this.KeyButtonEleven.Click += new System.Windows.RoutedEventHandler(this.HandleCommitFourth);
            this.KeyButtonEleven.MouseEnter += new System.Windows.Input.MouseEventHandler(this.UpdateSelectedPreset);
            this.KeyButtonEleven.MouseLeave += new System.Windows.Input.MouseEventHandler(this.HidePopup);
            return;
            case 99:
            this.KeyButtonTwelve = ((System.Windows.Controls.Button)(target));
            this.KeyButtonTwelve.Click += new System.Windows.RoutedEventHandler(this.HandleCommitFifth);
            this.KeyButtonTwelve.MouseEnter += new System.Windows.Input.MouseEventHandler(this.UpdateSelectedPreset);
            this.KeyButtonTwelve.MouseLeave += new System.Windows.Input.MouseEventHandler(this.HidePopup);
            return;
            case 100:
            this.ThirdWrapPanel = ((System.Windows.Controls.WrapPanel)(target));
            return;
            case 101:
            this.FourthToggle = ((System.Windows.Controls.Primitives.ToggleButton)(target));
            this.FourthToggle.Click += new System.Windows.RoutedEventHandler(this.OnAutoSaveChecked);
            this.FourthToggle.MouseEnter += new System.Windows.Input.MouseEventHandler(this.UpdateSelectedPreset);
            this.FourthToggle.MouseLeave += new System.Windows.Input.MouseEventHandler(this.HidePopup);
            return;
            case 102:
            this.FifthToggle = ((System.Windows.Controls.Primitives.ToggleButton)(target));
            this.FifthToggle.Click += new System.Windows.RoutedEventHandler(this.OnNotifyChecked);
            this.FifthToggle.MouseEnter += new System.Windows.Input.MouseEventHandler(this.UpdateSelectedPreset);
            this.FifthToggle.MouseLeave += new System.Windows.Input.MouseEventHandler(this.HidePopup);
            return;
            case 103:
            this.OptionToggleSix = ((System.Windows.Controls.Primitives.ToggleButton)(target));
            this.OptionToggleSix.Click += new System.Windows.RoutedEventHandler(this.OnLoggingChecked);
            this.OptionToggleSix.MouseEnter += new System.Windows.Input.MouseEventHandler(this.UpdateSelectedPreset);
            this.OptionToggleSix.MouseLeave += new System.Windows.Input.MouseEventHandler(this.HidePopup);
            return;
            case 104:
            this.OptionToggleSeven = ((System.Windows.Controls.Primitives.ToggleButton)(target));
            this.OptionToggleSeven.Click += new System.Windows.RoutedEventHandler(this.OnVerboseChecked);
            this.OptionToggleSeven.MouseEnter += new System.Windows.Input.MouseEventHandler(this.UpdateSelectedPreset);
            this.OptionToggleSeven.MouseLeave += new System.Windows.Input.MouseEventHandler(this.HidePopup);
            return;
            case 105:
            this.KeyButtonThirteen = ((System.Windows.Controls.Button)(target));
            this.KeyButtonThirteen.Click += new System.Windows.RoutedEventHandler(this.OpenDetailsWindow);
            this.KeyButtonThirteen.MouseEnter += new System.Windows.Input.MouseEventHandler(this.UpdateSelectedPreset);
            this.KeyButtonThirteen.MouseLeave += new System.Windows.Input.MouseEventHandler(this.HidePopup);
            return;
            case 106:
            this.FourthButton = ((System.Windows.Controls.Button)(target));
            this.FourthButton.Click += new System.Windows.RoutedEventHandler(this.OnRetryClicked);
            this.FourthButton.MouseEnter += new System.Windows.Input.MouseEventHandler(this.UpdateSelectedPreset);
            this.FourthButton.MouseLeave += new System.Windows.Input.MouseEventHandler(this.HidePopup);
            return;
            case 107:
            this.KeyButtonFifteen = ((System.Windows.Controls.Button)(target));
            this.KeyButtonFifteen.Click += new System.Windows.RoutedEventHandler(this.ResetState);
            this.KeyButtonFifteen.MouseEnter += new System.Windows.Input.MouseEventHandler(this.UpdateSelectedPreset);
            this.KeyButtonFifteen.MouseLeave += new System.Windows.Input.MouseEventHandler(this.HidePopup);
            return;
            }
            this.isComponentLoaded = true;
        }
    }
}

#pragma warning restore 1591
