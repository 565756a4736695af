namespace Geometry {
    using System;
    using System.ComponentModel;





    public partial class CalculatorWindow : System.Windows.Controls.ContentControl, System.Windows.Markup.IComponentConnector {

        public CalculatorWindow() {
            // The D3DImage must exist before line 20, where it becomes the grid background that
            // the renderer draws into.
            this.renderImage = new System.Windows.Interop.D3DImage();
            this.InitializeComponent();

            calculatorState = new Direct3D9Renderer();
            this.MainGrid.Background = new System.Windows.Media.ImageBrush(this.renderImage);
            this.refreshTimer = new System.Windows.Threading.DispatcherTimer();
            this.refreshTimer.Tick += new System.EventHandler(this.OnTimerTick);
            // This 100 ms interval sets how often the panel polls the renderer.
            this.refreshTimer.Interval = System.TimeSpan.FromMilliseconds(100D);
            this.evaluationWorker = new System.ComponentModel.BackgroundWorker();
            this.evaluationWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.OnWorkerDoWork);
            // The handler re-applies translated labels whenever DocumentManager raises this event.
            DocumentManager.Instance.AddSaved(new System.EventHandler(this.OnCultureChanged));
            System.TimeSpan startTime = System.TimeSpan.Zero;
            this.FrameValue.Text = startTime.Hours.ToString(StringDecoder.DecryptString(428063097))
                + StringDecoder.ResolveCachedString(1265196949)
                + startTime.Minutes.ToString(StringDecoder.DecryptString4(1188681384))
                + StringDecoder.DecodeString(1390533129)
                + startTime.Seconds.ToString(StringDecoder.ResolveCachedString(1265196612));
            this.TimeValue.Text = "";
            this.SizeLabel.Text = "モーション切替";
            this.ChannelTwo.ContentHost.Content = "再生/停止 mm 00/00";
            this.ChannelThree.ContentHost.Content = "自動ループ (ループ区間指定)";

            WidthLabel.Text = RangeValue.Text = CodecLabel.Text = StringDecoder.DecodeString2(417595748);
            HeightLabel.Text = NoteValue.Text = BitrateLabel.Text = StringDecoder.DecodeString4(978986609);
            DepthLabel.Text = QualityValue.Text = StatusLabel.Text = StringDecoder.ResolveCachedString(1265196613);

            WidthValue.Text = NoteLabel.Text = CodecValue.Text = StringDecoder.DecryptString4(1188681378);
            HeightValue.Text = QualityLabel.Text = BitrateValue.Text = "位置ｘ";
            DepthValue.Text = FormatLabel.Text = StatusValue.Text = "位置z";
            // This flag is set only after every label and visibility above has been assigned.
            this.isLoaded = true;
            // In single-motion mode the motion-switch button and toggle are hidden. Otherwise both
            // are shown.
            if (PropertyBag2.Instance.GetBoolOrDefault("singleMotion", false)) {
                KeypadButton04.Visibility = KeypadToggle02.Visibility = System.Windows.Visibility.Collapsed;
            }
            else {
                KeypadButton04.Visibility = KeypadToggle02.Visibility = System.Windows.Visibility.Visible;
            }
            KeypadToggle04.Visibility = System.Windows.Visibility.Collapsed;
            // Adding the tick count makes the mutex name differ between starts. The mutex is
            // created without being owned.
            gate = new System.Threading.Mutex(false, "GGmotionMtx" + System.Environment.TickCount.ToString());

        }
        public void ApplyLocalizedText() {
            FrameLabel.Text = DocumentManager.Instance.Translate("方向(rot)");
            TimeLabel.Text = DocumentManager.Instance.Translate("位置(pos)");
            RangeLabel.Text = DocumentManager.Instance.Translate("ﾓｰｼｮﾝ");
            DurationValue.Text = DocumentManager.Instance.Translate("オブジェクト編集");
            SizeValue.Text = DocumentManager.Instance.Translate("表示");
            RateLabel.Text = DocumentManager.Instance.Translate("スピード");
            PanLabel.Text = DocumentManager.Instance.Translate("Zoom");
            ChannelLabel.Text = DocumentManager.Instance.Translate("Reset");
            ChannelTwo.Caption = DocumentManager.Instance.Translate("路面表示");
            ChannelThree.Caption = DocumentManager.Instance.Translate("骨格表示");
            ChannelFour.Caption = DocumentManager.Instance.Translate("座標表示");
            ChannelOne.Caption = DocumentManager.Instance.Translate("モデル表示");
            FormatValue.Text = DocumentManager.Instance.Translate("ﾓｰｼｮﾝ開始");
        }

        void OnCultureChanged(object sender, System.EventArgs e) {
            this.ApplyLocalizedText();
        }


        void OnTimerTick(object sender, System.EventArgs e) {
            this.BeginRefresh();
        }
        public void BeginRefresh() {
            //timer
            frameIndex++;
            this.RefreshView2();
        }
        void RefreshView2() {
            string text;
            bool flag;
            bool locked = this.controller.Renderer.IsLocked();
            this.ChannelTwo.SetChecked(locked);
            this.GridToggle.IsChecked = locked;
            this.ChannelThree.SetChecked(this.controller.Renderer.IsVisible());
            this.ChannelFour.SetChecked(this.controller.Renderer.IsAnimating());
            // The model toggle shows checked when the renderer is not ready, so its state is the
            // inverse of IsReady.
            this.ChannelOne.SetChecked(!this.controller.Renderer.IsReady());
            System.TimeSpan elapsed = this.controller.Renderer.Elapsed();
            text = elapsed.Hours.ToString(StringDecoder.ResolveCachedString(1265196612))
                + StringDecoder.DecodeString2(417595644)
                + elapsed.Minutes.ToString(StringDecoder.DecodeString2(417595761))
                + StringDecoder.DecryptString4(1188681514)
                + elapsed.Seconds.ToString(StringDecoder.DecryptString4(1188681384));
            // Text is assigned only when it differs, so unchanged values cause no relayout on each
            // 100 ms tick.
            if (FrameValue.Text != text) {
                FrameValue.Text = text;
            }
            text = System.Math.Round(this.controller.Renderer.DataScale(), 4).ToString();
            if (TimeValue.Text != text) {
                TimeValue.Text = text;
            }
            flag = this.controller.Renderer.IsLocked();
            if (this.ChannelTwo.GetChecked() != flag) {
                this.ChannelTwo.SetChecked(flag);
            }
            flag = this.controller.Renderer.IsVisible();
            if (this.ChannelThree.GetChecked() != flag) {
                this.ChannelThree.SetChecked(flag);
            }
            flag = this.controller.Renderer.IsAnimating();
            if (flag != this.ChannelFour.GetChecked()) {
                this.ChannelFour.SetChecked(flag);
            }
            flag = !this.controller.Renderer.IsReady();
            if (flag != this.ChannelOne.GetChecked()) {
                this.ChannelOne.SetChecked(flag);
            }
            System.Windows.Media.Media3D.Point3D origin = this.controller.Renderer.Origin();
            // The number format depends on HasLabel and applies to every coordinate and bound
            // below.
            string format = "moc";
            if (this.controller.Renderer.HasLabel()) {
                format = "cm";
            }
            text = origin.X.ToString(format);
            // The matching input box is copied only when the displayed coordinate changes. A value
            // typed into the box stays until the position moves.
            if (WidthValue.Text != text) {
                WidthValue.Text = text;
                this.RateInput.Text = this.WidthValue.Text;
            }
            text = origin.Y.ToString(format);
            if (HeightValue.Text != text) {
                HeightValue.Text = text;
                this.StartInput.Text = this.HeightValue.Text;
            }
            text = origin.Z.ToString(format);
            if (DepthValue.Text != text) {
                DepthValue.Text = text;
                this.EndInput.Text = this.DepthValue.Text;
            }
            var bounds = this.controller.Renderer.Bounds();
            string boundsText = ChartPanel.SelectAxis(ref bounds, 782, 818).ToString(format);
            if (NoteLabel.Text != boundsText) {
                NoteLabel.Text = boundsText;
            }
            bounds = this.controller.Renderer.Bounds();
            boundsText = ChartPanel.SelectAxis(ref bounds, 975, 1010).ToString(format);
            if (QualityLabel.Text != boundsText) {
                QualityLabel.Text = boundsText;
            }
            bounds = this.controller.Renderer.Bounds();
            boundsText = ChartPanel.SelectAxis(ref bounds, 821, 779).ToString(format);
            if (FormatLabel.Text != boundsText) {
                FormatLabel.Text = boundsText;
            }
            bounds = this.controller.Renderer.Bounds();
            // The upper edge is the selected lower coordinate plus the box size. For example, a
            // start of 10 and a SizeX of 5 show 15.
            boundsText = (ChartPanel.SelectAxis(ref bounds, 687, 659) + this.controller.Renderer.Bounds().SizeX).ToString(format);
            if (CodecValue.Text != boundsText) {
                CodecValue.Text = boundsText;
            }
            bounds = this.controller.Renderer.Bounds();
            boundsText = (ChartPanel.SelectAxis(ref bounds, 394, 439) + this.controller.Renderer.Bounds().SizeY).ToString(format);
            if (BitrateValue.Text != boundsText) {
                BitrateValue.Text = boundsText;
            }
            bounds = this.controller.Renderer.Bounds();
            // Z is read directly from the bounds, unlike X and Y, which go through SelectAxis.
            boundsText = (bounds.Z + this.controller.Renderer.Bounds().SizeZ).ToString(format);
            if (StatusValue.Text != boundsText) {
                StatusValue.Text = boundsText;
            }
            // When no axis operation is set, the label shows "なし".
            if (this.controller.Renderer.Axis() != null) {
                ToolOperation axis = this.controller.Renderer.Axis();
                if (SizeLabel.Text != axis.GetProgramName()) {
                    SizeLabel.Text = axis.GetProgramName();
                }
            }
            else {
                if (SizeLabel.Text != "なし") {
                    {
                        SizeLabel.Text = "なし";
                    }
                }
            }
            // Plot details and controls are updated only while the panel is inactive. The scene is
            // still rendered on every pass.
            if (!this.isActive) {
                SurfacePlot plot = (object)this.controller.Renderer as SurfacePlot;
                if (!this.isClosing) {
                    // The result row is shown only for a non-null label that differs from the
                    // cached string. Otherwise the row is collapsed.
                    if (plot.Label() != null && plot.Label() != StringDecoder.ResolveCachedString(1265196957)) {
                        this.ResultLabel.Content = plot.Label();
                        this.DetailGrid.Visibility = System.Windows.Visibility.Visible;
                    }
                    else {
                        this.DetailGrid.Visibility = System.Windows.Visibility.Collapsed;
                    }
                }
                int count = plot.PointCount();
                // cel caches the last point count, so OnIndexChanged fires only when the count
                // actually changes, not on every tick.
                if (count != cel) {
                    cel = count;
                    this.OnIndexChanged(cel);
                }
                // With at least one point, recall is enabled only while the plot has no data. With
                // zero points it is always disabled.
                if (cel >= 1) {
                    this.MemoryRecallButton.IsEnabled = !plot.HasData();
                }
                else {
                    this.MemoryRecallButton.IsEnabled = false;
                }
                // The threshold is shown as a percentage offset from 100. For example, a threshold
                // of 0.25 gives 125 and -0.1 gives 90.
                int percent = 100 + (int)(plot.Threshold() * 100d);
                DurationLabel.Text = percent.ToString() + StringDecoder.DecryptString3(871139866);
                this.UpdateControls(plot);
            }
            this.controller.Renderer.Scene().RenderFrame();
            frameIndex--;
        }

        void OnWorkerDoWork(object sender, System.ComponentModel.DoWorkEventArgs e) {

            CalculatorWindow.UiCallback layoutCallback = new CalculatorWindow.UiCallback(this.InitializeLayout);

            // The loop runs only while an export is flagged and AppPaths reports processing. Once
            // either becomes false, the loop exits and ResetState is queued back to the UI thread.
            while (this.isExporting && AppPaths.IsProcessing()) {
                // The frame counter doubles as a busy flag: BeginRefresh raises it and
                // RefreshView2 lowers it at the end. While a refresh is running, this loop only
                // pumps dispatcher events, so a layout pass never overlaps a refresh.
                if (this.frameIndex >= 1) {
                    DispatcherPump.DoEvents();
                }
                else {
                    // The counter is raised before the synchronous Send-priority invoke, so a
                    // timer tick that fires during InitializeLayout sees a non-zero value. The 100
                    // ms wait matches the refresh timer interval.
                    this.frameIndex++;
                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send, layoutCallback);
                    DispatcherPump.WaitMilliseconds(100);
                }
            }
            CalculatorWindow.UiCallback resetCallback = new CalculatorWindow.UiCallback(this.ResetState);
            // BeginInvoke queues the reset without blocking, so the worker can finish while the UI
            // thread runs ResetState.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, resetCallback);
        }
        public void SetViewModel(CipherBase viewModel) {
            // The view model is stored as the controller through an object cast, and every refresh
            // reads its Renderer.
            this.controller = (StringDecoder)(object)viewModel;
        }
    }
}
