#pragma warning disable 1591

namespace Geometry {
    
    
    /// <summary>
    /// SettingsPanel
    /// </summary>
    public partial class SettingsPanel : global::System.Windows.Controls.ContentControl, global::System.Windows.Markup.IComponentConnector {
        
        
        /// <summary>
        /// Loads the panel's markup once; isAutoScroll is the loaded flag that Connect sets.
        /// </summary>
        public void InitializeComponent() {
            if (this.isAutoScroll) {
                return;
            }
            this.isAutoScroll = true;
            global::System.Uri resourceLocater = new global::System.Uri("/Geometry;component/settingspanel.xaml", global::System.UriKind.Relative);
            global::System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        void global::System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            global::Geometry.ViewportControl.AddFocusHandler(((SettingsPanel)(target)), new global::System.Windows.RoutedEventHandler(this.SyncFocusHighlights), 626, 581);
            return;
            case 2:
            this.rootGrid = ((global::System.Windows.Controls.Grid)(target));
            global::Geometry.PageCache.AttachMouseEnter(this.rootGrid, new global::System.Windows.Input.MouseEventHandler(this.OnEmptyMouseMove), 420, 405);
            return;
            case 3:
            this.headerRow = ((global::System.Windows.Controls.RowDefinition)(target));
            return;
            case 4:
            this.playbackControl = ((MarqueeControl)(target));
            return;
            case 5:
            this.ExpandToggle = ((global::System.Windows.Controls.Primitives.ToggleButton)(target));
            global::Geometry.ClickBinder2.AttachClick(this.ExpandToggle, new global::System.Windows.RoutedEventHandler(this.ToggleBusyState), 220, 139);
            global::Geometry.PageCache.AttachMouseEnter(this.ExpandToggle, new global::System.Windows.Input.MouseEventHandler(this.ShowHoverHelp), 700, 653);
            global::PririTra.Script.Outline.AttachMouseLeave(this.ExpandToggle, new global::System.Windows.Input.MouseEventHandler(this.HideHoverHelp), 603, 530);
            return;
            case 6:
            this.ContentStack = ((global::System.Windows.Controls.StackPanel)(target));
            return;
            case 7:
            this.playButton2 = ((global::System.Windows.Controls.Button)(target));
            global::Geometry.ElementEventArgs2.AttachPreviewMouseDown(this.playButton2, new global::System.Windows.Input.MouseButtonEventHandler(this.OnNextButtonClick), 904, 899);
            global::Geometry.GridLengthConverter.AttachMouseUp(this.playButton2, new global::System.Windows.Input.MouseButtonEventHandler(this.OnAnyButtonMouseUp), 510, 505);
            global::Geometry.PageCache.AttachMouseEnter(this.playButton2, new global::System.Windows.Input.MouseEventHandler(this.ShowHoverHelp), 66, 115);
            global::PririTra.Script.Outline.AttachMouseLeave(this.playButton2, new global::System.Windows.Input.MouseEventHandler(this.HideHoverHelp), 269, 324);
            return;
            case 8:
            this.nextButton = ((global::System.Windows.Controls.Button)(target));
            global::Geometry.ElementEventArgs2.AttachPreviewMouseDown(this.nextButton, new global::System.Windows.Input.MouseButtonEventHandler(this.OnPrevButtonClick), 945, 954);
            global::Geometry.GridLengthConverter.AttachMouseUp(this.nextButton, new global::System.Windows.Input.MouseButtonEventHandler(this.OnAnyButtonMouseUp), 210, 213);
            global::Geometry.PageCache.AttachMouseEnter(this.nextButton, new global::System.Windows.Input.MouseEventHandler(this.ShowHoverHelp), 28, 45);
            global::PririTra.Script.Outline.AttachMouseLeave(this.nextButton, new global::System.Windows.Input.MouseEventHandler(this.HideHoverHelp), 571, 626);
            return;
            case 9:
            this.playButton = ((global::System.Windows.Controls.Button)(target));
            global::Geometry.ElementEventArgs2.AttachPreviewMouseDown(this.playButton, new global::System.Windows.Input.MouseButtonEventHandler(this.OnStopButtonClick), 921, 914);
            global::Geometry.GridLengthConverter.AttachMouseUp(this.playButton, new global::System.Windows.Input.MouseButtonEventHandler(this.OnAnyButtonMouseUp), 688, 695);
            global::Geometry.PageCache.AttachMouseEnter(this.playButton, new global::System.Windows.Input.MouseEventHandler(this.ShowHoverHelp), 1013, 964);
            global::PririTra.Script.Outline.AttachMouseLeave(this.playButton, new global::System.Windows.Input.MouseEventHandler(this.HideHoverHelp), 368, 313);
            return;
            case 10:
            this.stopButton = ((global::System.Windows.Controls.Button)(target));
            global::Geometry.ElementEventArgs2.AttachPreviewMouseDown(this.stopButton, new global::System.Windows.Input.MouseButtonEventHandler(this.OnPlayButtonClick), 325, 334);
            global::Geometry.GridLengthConverter.AttachMouseUp(this.stopButton, new global::System.Windows.Input.MouseButtonEventHandler(this.OnAnyButtonMouseUp), 819, 820);
            global::Geometry.PageCache.AttachMouseEnter(this.stopButton, new global::System.Windows.Input.MouseEventHandler(this.ShowHoverHelp), 150, 167);
            global::PririTra.Script.Outline.AttachMouseLeave(this.stopButton, new global::System.Windows.Input.MouseEventHandler(this.HideHoverHelp), 893, 820);
            return;
            case 11:
            this.previousButton = ((global::System.Windows.Controls.Button)(target));
            global::Geometry.ElementEventArgs2.AttachPreviewMouseDown(this.previousButton, new global::System.Windows.Input.MouseButtonEventHandler(this.OnMuteButtonClick), 411, 400);
            global::Geometry.GridLengthConverter.AttachMouseUp(this.previousButton, new global::System.Windows.Input.MouseButtonEventHandler(this.OnAnyButtonMouseUp), 108, 107);
            global::Geometry.PageCache.AttachMouseEnter(this.previousButton, new global::System.Windows.Input.MouseEventHandler(this.ShowHoverHelp), 757, 708);
            global::PririTra.Script.Outline.AttachMouseLeave(this.previousButton, new global::System.Windows.Input.MouseEventHandler(this.HideHoverHelp), 788, 861);
            return;
            case 12:
            this.muteButton = ((global::System.Windows.Controls.Button)(target));
            global::Geometry.ElementEventArgs2.AttachPreviewMouseDown(this.muteButton, new global::System.Windows.Input.MouseButtonEventHandler(this.OnRecordButtonClick), 465, 474);
            global::Geometry.GridLengthConverter.AttachMouseUp(this.muteButton, new global::System.Windows.Input.MouseButtonEventHandler(this.OnAnyButtonMouseUp), 122, 125);
            global::Geometry.PageCache.AttachMouseEnter(this.muteButton, new global::System.Windows.Input.MouseEventHandler(this.ShowHoverHelp), 274, 291);
            global::PririTra.Script.Outline.AttachMouseLeave(this.muteButton, new global::System.Windows.Input.MouseEventHandler(this.HideHoverHelp), 984, 913);
            return;
            case 13:
            this.ItemHost = ((AngleMath)(target));
            return;
            case 14:
            this.footerGrid = ((global::System.Windows.Controls.Grid)(target));
            return;
            case 15:
            this.hoverLabel = ((global::System.Windows.Controls.Label)(target));
            return;
            case 16:
            this.titleBorder = ((global::System.Windows.Controls.Border)(target));
            return;
            case 17:
            this.HeaderBorder = ((global::System.Windows.Controls.Border)(target));
            return;
            case 18:
            this.titleText = ((global::System.Windows.Controls.TextBlock)(target));
            return;
            case 19:
            this.elapsedText = ((global::System.Windows.Controls.TextBlock)(target));
            return;
            case 20:
            this.BodyBorder = ((global::System.Windows.Controls.Border)(target));
            return;
            case 21:
            this.durationText = ((global::System.Windows.Controls.TextBlock)(target));
            return;
            case 22:
            this.remainingText = ((global::System.Windows.Controls.TextBlock)(target));
            return;
            case 23:
            this.TitleText = ((global::System.Windows.Controls.TextBlock)(target));
            return;
            case 24:
            this.FooterBorder = ((global::System.Windows.Controls.Border)(target));
            return;
            case 25:
            this.speedLabel = ((global::System.Windows.Controls.TextBlock)(target));
            return;
            case 26:
            this.volumeText = ((global::System.Windows.Controls.TextBlock)(target));
            return;
            case 27:
            this.LeftBorder2 = ((global::System.Windows.Controls.Border)(target));
            return;
            case 28:
            this.volumeLabel = ((global::System.Windows.Controls.TextBlock)(target));
            return;
            case 29:
            this.brightnessText = ((global::System.Windows.Controls.TextBlock)(target));
            return;
            case 30:
            this.brightnessLabel = ((global::System.Windows.Controls.TextBlock)(target));
            return;
            case 31:
            this.contrastText = ((global::System.Windows.Controls.TextBlock)(target));
            return;
            case 32:
            this.contrastLabel = ((global::System.Windows.Controls.TextBlock)(target));
            return;
            case 33:
            this.gammaText = ((global::System.Windows.Controls.TextBlock)(target));
            return;
            case 34:
            this.gammaLabel = ((global::System.Windows.Controls.TextBlock)(target));
            return;
            case 35:
            this.RightBorder = ((global::System.Windows.Controls.Border)(target));
            return;
            case 36:
            this.widthLabel = ((global::System.Windows.Controls.TextBlock)(target));
            return;
            case 37:
            this.widthCaption = ((global::System.Windows.Controls.TextBlock)(target));
            return;
            case 38:
            this.inputA = ((global::System.Windows.Controls.TextBox)(target));
            global::Geometry.KeyBinder.AttachKeyDown(this.inputA, new global::System.Windows.Input.KeyEventHandler(this.HandleFirstKeyDown), 546, 527);
            global::Geometry.DepthComparer.ToggleFocusHandler(this.inputA, new global::System.Windows.RoutedEventHandler(this.NoOpFirstClick), 905, 1002);
            return;
            case 39:
            this.heightLabel = ((global::System.Windows.Controls.TextBlock)(target));
            return;
            case 40:
            this.heightBox = ((global::System.Windows.Controls.TextBox)(target));
            global::Geometry.KeyBinder.AttachKeyDown(this.heightBox, new global::System.Windows.Input.KeyEventHandler(this.HandleSecondKeyDown), 229, 200);
            global::Geometry.DepthComparer.ToggleFocusHandler(this.heightBox, new global::System.Windows.RoutedEventHandler(this.NoOpSecondClick), 1013, 918);
            return;
            case 41:
            this.depthLabel = ((global::System.Windows.Controls.TextBlock)(target));
            return;
            case 42:
            this.depthBox = ((global::System.Windows.Controls.TextBox)(target));
            global::Geometry.KeyBinder.AttachKeyDown(this.depthBox, new global::System.Windows.Input.KeyEventHandler(this.HandleThirdKeyDown), 950, 923);
            global::Geometry.DepthComparer.ToggleFocusHandler(this.depthBox, new global::System.Windows.RoutedEventHandler(this.NoOpThirdClick), 896, 995);
            return;
            case 43:
            this.LeftBorder = ((global::System.Windows.Controls.Border)(target));
            return;
            case 44:
            this.sizeLabel = ((global::System.Windows.Controls.TextBlock)(target));
            return;
            case 45:
            this.sizeCaption = ((global::System.Windows.Controls.TextBlock)(target));
            return;
            case 46:
            this.offsetLabel = ((global::System.Windows.Controls.TextBlock)(target));
            return;
            case 47:
            this.offsetCaption = ((global::System.Windows.Controls.TextBlock)(target));
            return;
            case 48:
            this.xLabel = ((global::System.Windows.Controls.TextBlock)(target));
            return;
            case 49:
            this.yLabel = ((global::System.Windows.Controls.TextBlock)(target));
            return;
            case 50:
            this.zLabel = ((global::System.Windows.Controls.TextBlock)(target));
            return;
            case 51:
            this.BottomBorder2 = ((global::System.Windows.Controls.Border)(target));
            return;
            case 52:
            this.captionText = ((global::System.Windows.Controls.TextBlock)(target));
            return;
            case 53:
            this.rotationCaption = ((global::System.Windows.Controls.TextBlock)(target));
            return;
            case 54:
            this.pitchLabel = ((global::System.Windows.Controls.TextBlock)(target));
            return;
            case 55:
            this.yawLabel = ((global::System.Windows.Controls.TextBlock)(target));
            return;
            case 56:
            this.rollLabel = ((global::System.Windows.Controls.TextBlock)(target));
            return;
            case 57:
            this.rollCaption = ((global::System.Windows.Controls.TextBlock)(target));
            return;
            case 58:
            this.scaleLabel = ((global::System.Windows.Controls.TextBlock)(target));
            return;
            case 59:
            this.ContentBorderOne = ((global::System.Windows.Controls.Border)(target));
            return;
            case 60:
            this.scaleEditor = ((StatusIndicator)(target));
            return;
            case 61:
            this.xEditor = ((StatusIndicator)(target));
            return;
            case 62:
            this.yEditor = ((StatusIndicator)(target));
            return;
            case 63:
            this.zEditor = ((StatusIndicator)(target));
            return;
            case 64:
            this.BottomBorder = ((global::System.Windows.Controls.Border)(target));
            return;
            case 65:
            this.editorLabel = ((global::System.Windows.Controls.TextBlock)(target));
            return;
            case 66:
            this.opacityLabel = ((global::System.Windows.Controls.TextBlock)(target));
            return;
            case 67:
            this.opacityBox = ((global::System.Windows.Controls.TextBox)(target));
            global::Geometry.KeyBinder.AttachKeyDown(this.opacityBox, new global::System.Windows.Input.KeyEventHandler(this.HandleFourthKeyDown), 97, 76);
            global::Geometry.DepthComparer.ToggleFocusHandler(this.opacityBox, new global::System.Windows.RoutedEventHandler(this.CommitFirstValue2), 40, 75);
            return;
            case 68:
            this.blurLabel = ((global::System.Windows.Controls.TextBlock)(target));
            return;
            case 69:
            this.blurBox = ((global::System.Windows.Controls.TextBox)(target));
            global::Geometry.KeyBinder.AttachKeyDown(this.blurBox, new global::System.Windows.Input.KeyEventHandler(this.HandleFifthKeyDown), 840, 869);
            global::Geometry.DepthComparer.ToggleFocusHandler(this.blurBox, new global::System.Windows.RoutedEventHandler(this.CommitSecondValue2), 895, 796);
            return;
            case 70:
            this.tintLabel = ((global::System.Windows.Controls.TextBlock)(target));
            return;
            case 71:
            this.outputC = ((global::System.Windows.Controls.TextBox)(target));
            global::Geometry.KeyBinder.AttachKeyDown(this.outputC, new global::System.Windows.Input.KeyEventHandler(this.HandleSixthKeyDown), 601, 628);
            global::Geometry.DepthComparer.ToggleFocusHandler(this.outputC, new global::System.Windows.RoutedEventHandler(this.CommitThirdValue2), 29, 126);
            return;
            case 72:
            this.ContentBorderThree = ((global::System.Windows.Controls.Border)(target));
            return;
            case 73:
            this.gainLabel = ((global::System.Windows.Controls.TextBlock)(target));
            return;
            case 74:
            this.gainCaption = ((global::System.Windows.Controls.TextBlock)(target));
            return;
            case 75:
            this.firstValueBox = ((global::System.Windows.Controls.TextBox)(target));
            global::Geometry.KeyBinder.AttachKeyDown(this.firstValueBox, new global::System.Windows.Input.KeyEventHandler(this.OnFirstValueKeyDown), 962, 1007);
            global::Geometry.DepthComparer.ToggleFocusHandler(this.firstValueBox, new global::System.Windows.RoutedEventHandler(this.CommitFirstValue), 627, 528);
            return;
            case 76:
            this.biasLabel = ((global::System.Windows.Controls.TextBlock)(target));
            return;
            case 77:
            this.biasBox = ((global::System.Windows.Controls.TextBox)(target));
            global::Geometry.KeyBinder.AttachKeyDown(this.biasBox, new global::System.Windows.Input.KeyEventHandler(this.OnSecondValueKeyDown), 451, 494);
            global::Geometry.DepthComparer.ToggleFocusHandler(this.biasBox, new global::System.Windows.RoutedEventHandler(this.CommitSecondValue), 680, 715);
            return;
            case 78:
            this.clipLabel = ((global::System.Windows.Controls.TextBlock)(target));
            return;
            case 79:
            this.clipBox = ((global::System.Windows.Controls.TextBox)(target));
            global::Geometry.KeyBinder.AttachKeyDown(this.clipBox, new global::System.Windows.Input.KeyEventHandler(this.OnThirdValueKeyDown), 774, 811);
            global::Geometry.DepthComparer.ToggleFocusHandler(this.clipBox, new global::System.Windows.RoutedEventHandler(this.CommitThirdValue), 718, 685);
            return;
            case 80:
            this.clipBorder = ((global::System.Windows.Controls.Border)(target));
            global::Geometry.PageCache.AttachMouseEnter(this.clipBorder, new global::System.Windows.Input.MouseEventHandler(this.HandleMouseNoOpOne), 893, 844);
            global::PririTra.Script.Outline.AttachMouseLeave(this.clipBorder, new global::System.Windows.Input.MouseEventHandler(this.HandleMouseNoOpTwo), 481, 424);
            return;
            case 81:
            this.buttonPanel = ((global::System.Windows.Controls.WrapPanel)(target));
            return;
            case 82:
            this.ExpandButtonOne = ((global::System.Windows.Controls.Button)(target));
            global::Geometry.ClickBinder2.AttachClick(this.ExpandButtonOne, new global::System.Windows.RoutedEventHandler(this.StartBackgroundWork), 748, 699);
            global::Geometry.PageCache.AttachMouseEnter(this.ExpandButtonOne, new global::System.Windows.Input.MouseEventHandler(this.ShowHoverHelp), 286, 303);
            global::PririTra.Script.Outline.AttachMouseLeave(this.ExpandButtonOne, new global::System.Windows.Input.MouseEventHandler(this.HideHoverHelp), 747, 674);
            return;
            case 83:
            this.ButtonOne = ((global::System.Windows.Controls.Button)(target));
            global::Geometry.ClickBinder2.AttachClick(this.ButtonOne, new global::System.Windows.RoutedEventHandler(this.OnWorkFinished), 217, 142);
            global::Geometry.PageCache.AttachMouseEnter(this.ButtonOne, new global::System.Windows.Input.MouseEventHandler(this.ShowHoverHelp), 39, 22);
            global::PririTra.Script.Outline.AttachMouseLeave(this.ButtonOne, new global::System.Windows.Input.MouseEventHandler(this.HideHoverHelp), 119, 62);
            return;
            case 84:
            this.ExpandButtonThree = ((global::System.Windows.Controls.Button)(target));
            global::Geometry.ClickBinder2.AttachClick(this.ExpandButtonThree, new global::System.Windows.RoutedEventHandler(this.OnCancelRequested), 215, 128);
            global::Geometry.PageCache.AttachMouseEnter(this.ExpandButtonThree, new global::System.Windows.Input.MouseEventHandler(this.ShowHoverHelp), 312, 265);
            global::PririTra.Script.Outline.AttachMouseLeave(this.ExpandButtonThree, new global::System.Windows.Input.MouseEventHandler(this.HideHoverHelp), 486, 431);
            return;
            case 85:
            this.ExpandButtonFour = ((global::System.Windows.Controls.Button)(target));
            global::Geometry.ClickBinder2.AttachClick(this.ExpandButtonFour, new global::System.Windows.RoutedEventHandler(this.OnApplyClicked), 935, 1008);
            global::Geometry.PageCache.AttachMouseEnter(this.ExpandButtonFour, new global::System.Windows.Input.MouseEventHandler(this.ShowHoverHelp), 138, 187);
            global::PririTra.Script.Outline.AttachMouseLeave(this.ExpandButtonFour, new global::System.Windows.Input.MouseEventHandler(this.HideHoverHelp), 781, 836);
            return;
            case 86:
            this.ActionButtonOne = ((global::System.Windows.Controls.Button)(target));
            global::Geometry.ClickBinder2.AttachClick(this.ActionButtonOne, new global::System.Windows.RoutedEventHandler(this.HandleStartClick), 235, 188);
            global::Geometry.PageCache.AttachMouseEnter(this.ActionButtonOne, new global::System.Windows.Input.MouseEventHandler(this.ShowHoverHelp), 105, 88);
            global::PririTra.Script.Outline.AttachMouseLeave(this.ActionButtonOne, new global::System.Windows.Input.MouseEventHandler(this.HideHoverHelp), 746, 675);
            return;
            case 87:
            this.ActionButtonTwo = ((global::System.Windows.Controls.Button)(target));
            global::Geometry.ClickBinder2.AttachClick(this.ActionButtonTwo, new global::System.Windows.RoutedEventHandler(this.HandleStopClick), 40, 127);
            global::Geometry.PageCache.AttachMouseEnter(this.ActionButtonTwo, new global::System.Windows.Input.MouseEventHandler(this.ShowHoverHelp), 1004, 989);
            global::PririTra.Script.Outline.AttachMouseLeave(this.ActionButtonTwo, new global::System.Windows.Input.MouseEventHandler(this.HideHoverHelp), 38, 111);
            return;
            case 88:
            this.modeButton3 = ((global::System.Windows.Controls.Button)(target));
            global::Geometry.ClickBinder2.AttachClick(this.modeButton3, new global::System.Windows.RoutedEventHandler(this.ToggleThirdRaiseClick), 645, 722);
            global::Geometry.PageCache.AttachMouseEnter(this.modeButton3, new global::System.Windows.Input.MouseEventHandler(this.ShowHoverHelp), 25, 40);
            global::PririTra.Script.Outline.AttachMouseLeave(this.modeButton3, new global::System.Windows.Input.MouseEventHandler(this.HideHoverHelp), 591, 518);
            return;
            case 89:
            this.ActionButtonThree = ((global::System.Windows.Controls.Button)(target));
            global::Geometry.ClickBinder2.AttachClick(this.ActionButtonThree, new global::System.Windows.RoutedEventHandler(this.ResetControls), 973, 922);
            global::Geometry.PageCache.AttachMouseEnter(this.ActionButtonThree, new global::System.Windows.Input.MouseEventHandler(this.ShowHoverHelp), 551, 534);
            global::PririTra.Script.Outline.AttachMouseLeave(this.ActionButtonThree, new global::System.Windows.Input.MouseEventHandler(this.HideHoverHelp), 453, 396);
            return;
            case 90:
            this.ItemToggleOne = ((global::System.Windows.Controls.Primitives.ToggleButton)(target));
            global::Geometry.ClickBinder2.AttachClick(this.ItemToggleOne, new global::System.Windows.RoutedEventHandler(this.ToggleFirstClick), 217, 142);
            global::Geometry.PageCache.AttachMouseEnter(this.ItemToggleOne, new global::System.Windows.Input.MouseEventHandler(this.ShowHoverHelp), 120, 73);
            global::PririTra.Script.Outline.AttachMouseLeave(this.ItemToggleOne, new global::System.Windows.Input.MouseEventHandler(this.HideHoverHelp), 955, 1010);
            return;
            case 91:
            this.ItemToggleTwo = ((global::System.Windows.Controls.Primitives.ToggleButton)(target));
            global::Geometry.ClickBinder2.AttachClick(this.ItemToggleTwo, new global::System.Windows.RoutedEventHandler(this.ToggleSecondClick), 807, 880);
            global::Geometry.PageCache.AttachMouseEnter(this.ItemToggleTwo, new global::System.Windows.Input.MouseEventHandler(this.ShowHoverHelp), 680, 665);
            global::PririTra.Script.Outline.AttachMouseLeave(this.ItemToggleTwo, new global::System.Windows.Input.MouseEventHandler(this.HideHoverHelp), 76, 5);
            return;
            case 92:
            this.ItemToggleThree = ((global::System.Windows.Controls.Primitives.ToggleButton)(target));
            global::Geometry.ClickBinder2.AttachClick(this.ItemToggleThree, new global::System.Windows.RoutedEventHandler(this.ToggleThirdClick), 13, 90);
            global::Geometry.PageCache.AttachMouseEnter(this.ItemToggleThree, new global::System.Windows.Input.MouseEventHandler(this.ShowHoverHelp), 771, 818);
            global::PririTra.Script.Outline.AttachMouseLeave(this.ItemToggleThree, new global::System.Windows.Input.MouseEventHandler(this.HideHoverHelp), 253, 180);
            return;
            case 93:
            this.ButtonFour = ((global::System.Windows.Controls.Button)(target));
            global::Geometry.ClickBinder2.AttachClick(this.ButtonFour, new global::System.Windows.RoutedEventHandler(this.ToggleFourthClick), 817, 870);
            global::Geometry.PageCache.AttachMouseEnter(this.ButtonFour, new global::System.Windows.Input.MouseEventHandler(this.ShowHoverHelp), 236, 221);
            global::PririTra.Script.Outline.AttachMouseLeave(this.ButtonFour, new global::System.Windows.Input.MouseEventHandler(this.HideHoverHelp), 260, 333);
            return;
            case 94:
            this.ButtonFive = ((global::System.Windows.Controls.Button)(target));
            global::Geometry.ClickBinder2.AttachClick(this.ButtonFive, new global::System.Windows.RoutedEventHandler(this.ToggleFifthClick), 158, 201);
            this.ButtonFive.MouseEnter += new global::System.Windows.Input.MouseEventHandler(this.ShowHoverHelp);
            this.ButtonFive.MouseLeave += new global::System.Windows.Input.MouseEventHandler(this.HideHoverHelp);
            return;
            case 95:
            this.ItemWrapOne = ((global::System.Windows.Controls.WrapPanel)(target));
            return;
            case 96:
            this.ItemWrapTwo = ((global::System.Windows.Controls.WrapPanel)(target));
            return;
            case 97:
            this.effectButton1 = ((global::System.Windows.Controls.Button)(target));
            this.effectButton1.Click += new global::System.Windows.RoutedEventHandler(this.CloseFirstClick);
            this.effectButton1.MouseEnter += new global::System.Windows.Input.MouseEventHandler(this.ShowHoverHelp);
            this.effectButton1.MouseLeave += new global::System.Windows.Input.MouseEventHandler(this.HideHoverHelp);
            return;
            case 98:
            this.effectButton2 = ((global::System.Windows.Controls.Button)(target));
            this.effectButton2.Click += new global::System.Windows.RoutedEventHandler(this.CloseSecondClick);
            this.effectButton2.MouseEnter += new global::System.Windows.Input.MouseEventHandler(this.ShowHoverHelp);
            this.effectButton2.MouseLeave += new global::System.Windows.Input.MouseEventHandler(this.HideHoverHelp);
            return;
            case 99:
            this.effectButton3 = ((global::System.Windows.Controls.Button)(target));
            this.effectButton3.Click += new global::System.Windows.RoutedEventHandler(this.CloseThirdClick);
            this.effectButton3.MouseEnter += new global::System.Windows.Input.MouseEventHandler(this.ShowHoverHelp);
            this.effectButton3.MouseLeave += new global::System.Windows.Input.MouseEventHandler(this.HideHoverHelp);
            return;
            case 100:
            this.ItemWrapThree = ((global::System.Windows.Controls.WrapPanel)(target));
            return;
            case 101:
            this.ItemToggleFour = ((global::System.Windows.Controls.Primitives.ToggleButton)(target));
            this.ItemToggleFour.Click += new global::System.Windows.RoutedEventHandler(this.OnAutoStartToggled);
            this.ItemToggleFour.MouseEnter += new global::System.Windows.Input.MouseEventHandler(this.ShowHoverHelp);
            this.ItemToggleFour.MouseLeave += new global::System.Windows.Input.MouseEventHandler(this.HideHoverHelp);
            return;
            case 102:
            this.ItemToggleFive = ((global::System.Windows.Controls.Primitives.ToggleButton)(target));
            this.ItemToggleFive.Click += new global::System.Windows.RoutedEventHandler(this.OnAutoUpdateToggled);
            this.ItemToggleFive.MouseEnter += new global::System.Windows.Input.MouseEventHandler(this.ShowHoverHelp);
            this.ItemToggleFive.MouseLeave += new global::System.Windows.Input.MouseEventHandler(this.HideHoverHelp);
            return;
            case 103:
            this.ItemToggleSix = ((global::System.Windows.Controls.Primitives.ToggleButton)(target));
            this.ItemToggleSix.Click += new global::System.Windows.RoutedEventHandler(this.OnNotifyToggled);
            this.ItemToggleSix.MouseEnter += new global::System.Windows.Input.MouseEventHandler(this.ShowHoverHelp);
            this.ItemToggleSix.MouseLeave += new global::System.Windows.Input.MouseEventHandler(this.HideHoverHelp);
            return;
            case 104:
            this.colorToggle4 = ((global::System.Windows.Controls.Primitives.ToggleButton)(target));
            this.colorToggle4.Click += new global::System.Windows.RoutedEventHandler(this.OnLogToggled);
            this.colorToggle4.MouseEnter += new global::System.Windows.Input.MouseEventHandler(this.ShowHoverHelp);
            this.colorToggle4.MouseLeave += new global::System.Windows.Input.MouseEventHandler(this.HideHoverHelp);
            return;
            case 105:
            this.ButtonSix = ((global::System.Windows.Controls.Button)(target));
            this.ButtonSix.Click += new global::System.Windows.RoutedEventHandler(this.ShowDetailsWindow);
            this.ButtonSix.MouseEnter += new global::System.Windows.Input.MouseEventHandler(this.ShowHoverHelp);
            this.ButtonSix.MouseLeave += new global::System.Windows.Input.MouseEventHandler(this.HideHoverHelp);
            return;
            case 106:
            this.ButtonSeven = ((global::System.Windows.Controls.Button)(target));
            this.ButtonSeven.Click += new global::System.Windows.RoutedEventHandler(this.OnRefreshClicked);
            this.ButtonSeven.MouseEnter += new global::System.Windows.Input.MouseEventHandler(this.ShowHoverHelp);
            this.ButtonSeven.MouseLeave += new global::System.Windows.Input.MouseEventHandler(this.HideHoverHelp);
            return;
            case 107:
            this.helpButton = ((global::System.Windows.Controls.Button)(target));
            this.helpButton.Click += new global::System.Windows.RoutedEventHandler(this.OnResetClick);
            this.helpButton.MouseEnter += new global::System.Windows.Input.MouseEventHandler(this.ShowHoverHelp);
            this.helpButton.MouseLeave += new global::System.Windows.Input.MouseEventHandler(this.HideHoverHelp);
            return;
            }
            this.isAutoScroll = true;
        }
    }
}

#pragma warning restore 1591
