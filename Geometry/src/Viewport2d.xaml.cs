using System;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using Point = System.Windows.Point;

namespace Geometry
{
    /// <summary>
    /// Interaction logic for Viewport2d.xaml
    /// </summary>
    public partial class FilterPanel : System.Windows.Controls.ContentControl
    {
        public FilterPanel()
        {
            // The D3DImage must exist before ApplyBackground uses it as the grid's brush.
            this.imageSource = new System.Windows.Interop.D3DImage();
            InitializeComponent();
            this.contentHost = new D3DDevice();
            ThemeVariant.ApplyBackground(this.rootGrid, new System.Windows.Media.ImageBrush(this.imageSource), 957, 1012);
            this.refreshTimer = new System.Windows.Threading.DispatcherTimer();
            SelectionTool.AttachTick(this.refreshTimer, new System.EventHandler(this.OnRefreshTick), 251, 252);
            // The timer ticks every 100 ms, matching the worker's sleep between queued refreshes.
            UndoRedoHistory.SetInterval(this.refreshTimer, DocumentExporter.ToTimeSpan(100d, 1014, 986), 958, 899);
            this.worker = new System.ComponentModel.BackgroundWorker();
            GCodeParser.AttachDoWork(this.worker, new System.ComponentModel.DoWorkEventHandler(this.OnDoWork), 540, 530);
            // Labels are re-translated whenever the culture changes. The constructor sets only the
            // initial placeholder texts.
            Localizer.Creator.AddCultureChanged(new System.EventHandler(this.OnCultureChanged));

            // The duration label starts as a zero TimeSpan, formatted the same way as the elapsed
            // time in RefreshDisplay.
            System.TimeSpan zero = DocumentExporter.ToTimeSpan(0d, 696, 660);
            string[] parts = new string[5];
            int leading = SecondSampleEntries.GetTimeComponent(ref zero, 170, 235);
            parts[0] = FormatHelper.FormatInt32(ref leading, StringDecoder.DecodeString5(1434660759), 125, 76);
            parts[1] = StringDecoder.DecodeString6(224054222);
            int middle = ImageAsset.GetMinutes(ref zero, 15, 42);
            parts[2] = FormatHelper.FormatInt32(ref middle, StringDecoder.DecodeString3(1540053002), 339, 354);
            parts[3] = StringDecoder.Decrypt(957506151);
            int trailing = SecondSampleEntries.GetTimeComponent(ref zero, 828, 894);
            parts[4] = FormatHelper.FormatInt32(ref trailing, StringDecoder.DecodeString6(224053778), 114, 67);
            LanguageProvider.SetTextValue(this.durationText, MillToolpath.ConcatStrings(parts, 442, 405), 370, 340);

            LanguageProvider.SetTextValue(this.seekHintText, StringDecoder.DecodeString3(1540053302), 0, 38);
            LanguageProvider.SetTextValue(this.artistText, StringDecoder.ResolveString(1017064540), 765, 731);
            MainWindow3.SetContent(this.rightProgress.LabelHost, StringDecoder.DecryptString(1890623625), 995, 920);
            MainWindow3.SetContent(this.topProgress.LabelHost, StringDecoder.DecodeString2(1906432652), 967, 956);

            string firstText = StringDecoder.ResolveString(1017064719);
            LanguageProvider.SetTextValue(this.frameText, firstText, 234, 204);
            LanguageProvider.SetTextValue(this.hashText, firstText, 234, 204);
            LanguageProvider.SetTextValue(this.genreText, firstText, 366, 328);

            string secondText = StringDecoder.DecodeString4(1467999198);
            LanguageProvider.SetTextValue(this.ratioText, secondText, 195, 229);
            LanguageProvider.SetTextValue(this.bitrateText, secondText, 248, 222);
            LanguageProvider.SetTextValue(this.ratingText, secondText, 64, 102);

            string thirdText = StringDecoder.DecodeString6(224053777);
            LanguageProvider.SetTextValue(this.infoBodyText, thirdText, 795, 829);
            LanguageProvider.SetTextValue(this.sampleText, thirdText, 765, 731);
            LanguageProvider.SetTextValue(this.discText, thirdText, 574, 536);

            string fourthText = StringDecoder.DecodeString3(1540053003);
            LanguageProvider.SetTextValue(this.fpsText, fourthText, 730, 764);
            this.yearText.Text = this.codecText.Text = fourthText;

            this.trackText.Text = this.channelsText.Text = this.infoTitleText.Text = StringDecoder.DecodeString2(1906432826);
            this.lengthText.Text = this.formatText.Text = this.infoFooterText.Text = StringDecoder.ResolveString(1017064718);
            this.isActive = true;
            // The two controls are hidden when the stored flag is true, and the flag defaults to
            // false when it is missing. The seventh option toggle is always collapsed here.
            if (SettingsStore2.FieldAccessor.GetBool(StringDecoder.DecodeString2(1906433020), false)) {
                this.FifthToggle.Visibility = System.Windows.Visibility.Collapsed;
                this.KeyButtonThirteen.Visibility = System.Windows.Visibility.Collapsed;
            } else {
                this.FifthToggle.Visibility = System.Windows.Visibility.Visible;
                this.KeyButtonThirteen.Visibility = System.Windows.Visibility.Visible;
            }
            this.OptionToggleSeven.Visibility = System.Windows.Visibility.Collapsed;
            // The mutex name ends with the current tick count, so each instance normally gets a
            // different name. It is created without initial ownership.
            this.instanceMutex = new System.Threading.Mutex(false, StringDecoder.DecryptString2(687115465) + System.Environment.TickCount.ToString());
        }

        /// <summary>
        /// Every caption is taken through the localizer. This method is called again on each
        /// culture change, so it must only overwrite text and never add anything.
        /// </summary>
        public void RefreshStatusLabels()
        {
            LanguageProvider.SetTextValue(this.elapsedText, Localizer.Creator.Translate(StringDecoder.DecodeString3(1540052996)), 293, 259);
            LanguageProvider.SetTextValue(this.seekText, Localizer.Creator.Translate(StringDecoder.ResolveString(1017064817)), 364, 330);
            LanguageProvider.SetTextValue(this.titleText, Localizer.Creator.Translate(StringDecoder.DecodeString6(224053776)), 991, 1017);
            this.rightProgress.Caption = Localizer.Creator.Translate(StringDecoder.DecodeString2(1906432821));
            this.topProgress.Caption = Localizer.Creator.Translate(StringDecoder.DecodeString4(1467999197));
            this.bottomProgress.Caption = Localizer.Creator.Translate(StringDecoder.DecodeString3(1540052997));
            this.leftProgress.Caption = Localizer.Creator.Translate(StringDecoder.ResolveString(1017064816));
            LanguageProvider.SetTextValue(this.rangeLabel, Localizer.Creator.Translate(StringDecoder.DecodeString6(224053775)), 517, 547);
            LanguageProvider.SetTextValue(this.progressText, Localizer.Creator.Translate(StringDecoder.DecodeString2(1906432820)), 642, 676);
            LanguageProvider.SetTextValue(this.layerText, Localizer.Creator.Translate(StringDecoder.DecodeString4(1467999196)), 130, 164);
            this.sizeText.Text = Localizer.Creator.Translate(StringDecoder.DecodeString3(1540052998));
            this.albumText.Text = Localizer.Creator.Translate(StringDecoder.ResolveString(1017064819));
            this.pathLabel.Text = Localizer.Creator.Translate(StringDecoder.DecodeString6(224053774));
        }

        void OnCultureChanged(object sender, EventArgs e)
        {
            this.RefreshStatusLabels();
        }

        void OnRefreshTick(object sender, EventArgs e)
        {
            this.BeginRefresh2();
        }

        public void BeginRefresh2()
        {
            // This counter is paired with the decrement at the end of RefreshDisplay. While it is
            // 1 or more, the background loop in OnDoWork skips its own refresh.
            this.attemptCount++;
            this.RefreshDisplay();
        }

        void RefreshDisplay()
        {
            string text;
            bool state;

            // These first SetChecked calls always write. The comparisons further down only write
            // when the state differs from what is shown.
            bool complete = this.filterModel.Tool().IsComplete();
            this.rightProgress.SetChecked(complete);
            this.FirstToggle.IsChecked = complete;
            this.topProgress.SetChecked(this.filterModel.Tool().IsStopped());
            this.bottomProgress.SetChecked(this.filterModel.Tool().HasData());
            this.leftProgress.SetChecked(!this.filterModel.Tool().IsInitialized());

            System.TimeSpan elapsed = this.filterModel.Tool().Elapsed();
            string[] parts = new string[5];
            int leading = SecondSampleEntries.GetTimeComponent(ref elapsed, 32, 97);
            parts[0] = FormatHelper.FormatInt32(ref leading, StringDecoder.DecodeString6(224053778), 479, 494);
            parts[1] = StringDecoder.ResolveString(1017064674);
            int middle = ImageAsset.GetMinutes(ref elapsed, 541, 568);
            parts[2] = FormatHelper.FormatInt32(ref middle, StringDecoder.ResolveString(1017064818), 866, 851);
            parts[3] = StringDecoder.DecodeString3(1540053429);
            int trailing = SecondSampleEntries.GetTimeComponent(ref elapsed, 618, 552);
            parts[4] = FormatHelper.FormatInt32(ref trailing, StringDecoder.DecodeString3(1540053002), 630, 583);
            text = MillToolpath.ConcatStrings(parts, 878, 833);
            // The elapsed time is built from three formatted components joined by two separators,
            // and the label is written only if the result changed.
            if (Gauge.NotEquals(KeyboardToolWindow.GetTextValue(this.durationText, 988, 980), text, 582, 558)) {
                LanguageProvider.SetTextValue(this.durationText, text, 496, 470);
            }

            // Progress is rounded to 4 decimal places before display, so tiny changes below that
            // precision don't rewrite the label.
            double progress = ConfigRecord.RoundValue(this.filterModel.Tool().Progress(), 4, 860, 794);
            text = progress.ToString();
            if (Gauge.NotEquals(KeyboardToolWindow.GetTextValue(this.seekHintText, 1015, 1023), text, 456, 416)) {
                LanguageProvider.SetTextValue(this.seekHintText, text, 353, 327);
            }

            state = this.filterModel.Tool().IsComplete();
            if (this.rightProgress.GetChecked() != state) {
                this.rightProgress.SetChecked(state);
            }
            state = this.filterModel.Tool().IsStopped();
            if (this.topProgress.GetChecked() != state) {
                this.topProgress.SetChecked(state);
            }
            state = this.filterModel.Tool().HasData();
            if (state != this.bottomProgress.GetChecked()) {
                this.bottomProgress.SetChecked(state);
            }
            state = !this.filterModel.Tool().IsInitialized();
            if (state != this.leftProgress.GetChecked()) {
                this.leftProgress.SetChecked(state);
            }

            System.Windows.Media.Media3D.Point3D position = this.filterModel.Tool().Center();
            // One format string is chosen per tick and used for every coordinate and bound below,
            // so all readouts change precision together.
            string format = this.filterModel.Tool().IsAnimated()
                ? StringDecoder.DecodeString3(1540053003)
                : StringDecoder.Decrypt(957506505);

            double positionX = CurvePath.ExtractX(ref position, 801, 836);
            text = SphereMeshBuilder.FormatValue(ref positionX, format, 939, 1012);
            // Each label is written only when its text differs. This avoids redundant layout work
            // on every 100 ms tick. The paired box is then copied from the label's new text.
            if (Gauge.NotEquals(KeyboardToolWindow.GetTextValue(this.yearText, 890, 882), text, 388, 492)) {
                LanguageProvider.SetTextValue(this.yearText, text, 83, 117);
                ColorPickerControl2.SetTextValue(this.SearchBox, KeyboardToolWindow.GetTextValue(this.yearText, 509, 501), 833, 808);
            }

            double positionY = ImageLibrary.GetY(ref position, 761, 686);
            text = SphereMeshBuilder.FormatValue(ref positionY, format, 2, 93);
            if (Gauge.NotEquals(KeyboardToolWindow.GetTextValue(this.trackText, 950, 958), text, 162, 202)) {
                LanguageProvider.SetTextValue(this.trackText, text, 799, 825);
                ColorPickerControl2.SetTextValue(this.nameBox, KeyboardToolWindow.GetTextValue(this.trackText, 121, 113), 463, 422);
            }

            double positionZ = PrintSettings.GetPointZ(ref position, 856, 875);
            text = SphereMeshBuilder.FormatValue(ref positionZ, format, 674, 765);
            if (Gauge.NotEquals(KeyboardToolWindow.GetTextValue(this.lengthText, 372, 380), text, 310, 350)) {
                LanguageProvider.SetTextValue(this.lengthText, text, 496, 470);
                ColorPickerControl2.SetTextValue(this.sizeBox, KeyboardToolWindow.GetTextValue(this.lengthText, 312, 304), 337, 312);
            }

            System.Windows.Media.Media3D.Rect3D bounds = this.filterModel.Tool().Bounds();
            double minX = SceneLayer2.GetRectX(ref bounds, 545, 549);
            text = SphereMeshBuilder.FormatValue(ref minX, format, 224, 191);
            if (Gauge.NotEquals(KeyboardToolWindow.GetTextValue(this.codecText, 129, 137), text, 349, 309)) {
                LanguageProvider.SetTextValue(this.codecText, text, 628, 594);
            }

            bounds = this.filterModel.Tool().Bounds();
            double minY = Win32Api.Gdi.GetRectY(ref bounds, 379, 272);
            text = SphereMeshBuilder.FormatValue(ref minY, format, 401, 462);
            if (Gauge.NotEquals(KeyboardToolWindow.GetTextValue(this.channelsText, 637, 629), text, 776, 864)) {
                LanguageProvider.SetTextValue(this.channelsText, text, 227, 197);
            }

            bounds = this.filterModel.Tool().Bounds();
            double minZ = BinaryHelpers.GetRect3DZ(ref bounds, 804, 873);
            text = SphereMeshBuilder.FormatValue(ref minZ, format, 308, 363);
            if (Gauge.NotEquals(KeyboardToolWindow.GetTextValue(this.formatText, 220, 212), text, 953, 977)) {
                LanguageProvider.SetTextValue(this.formatText, text, 377, 351);
            }

            bounds = this.filterModel.Tool().Bounds();
            double left = SceneLayer2.GetRectX(ref bounds, 498, 502);
            // The maximum along X is the minimum plus the size. For example, X = 10 and SizeX = 40
            // give 50. The bounds are read again from Tool() for each axis.
            System.Windows.Media.Media3D.Rect3D extent = this.filterModel.Tool().Bounds();
            double maxX = left + RouteGenerator.ReadSizeX(ref extent, 602, 574);
            text = SphereMeshBuilder.FormatValue(ref maxX, format, 434, 493);
            if (Gauge.NotEquals(KeyboardToolWindow.GetTextValue(this.fpsText, 132, 140), text, 321, 297)) {
                LanguageProvider.SetTextValue(this.fpsText, text, 294, 256);
            }

            bounds = this.filterModel.Tool().Bounds();
            double bottom = Win32Api.Gdi.GetRectY(ref bounds, 476, 439);
            extent = this.filterModel.Tool().Bounds();
            double maxY = bottom + SubmitEventArgs.GetRectHeight(ref extent, 614, 515);
            text = maxY.ToString(format);
            if (this.infoTitleText.Text != text) {
                this.infoTitleText.Text = text;
            }

            // Same min-plus-size rule for Z. For example, Z = -5 and SizeZ = 20 give a maximum of
            // 15.
            double lowZ = this.filterModel.Tool().Bounds().Z;
            double maxZ = lowZ + this.filterModel.Tool().Bounds().SizeZ;
            text = maxZ.ToString(format);
            if (this.infoFooterText.Text != text) {
                this.infoFooterText.Text = text;
            }

            // When there is no current operation, a fixed placeholder text is shown instead.
            if (this.filterModel.Tool().Series() != null) {
                CamOperation operation = this.filterModel.Tool().Series();
                if (this.artistText.Text != operation.GetLabel()) {
                    this.artistText.Text = operation.GetLabel();
                }
            } else if (this.artistText.Text != StringDecoder.DecodeString(540081656)) {
                this.artistText.Text = StringDecoder.DecodeString5(1434660731);
            }

            // While isDirty is set, the plot-specific part of the refresh is skipped entirely. The
            // source refresh below still runs.
            if (!this.isDirty) {
                // Tool() is cast to SurfacePlot2 with "as", so the calls below assume it really is
                // one.
                SurfacePlot2 plot = this.filterModel.Tool() as SurfacePlot2;
                // While a popup is open, the status label and its grid are left as they are.
                if (!this.isPopupOpen) {
                    if (plot.Title() != null && plot.Title() != StringDecoder.DecodeString6(224054228)) {
                        this.StatusLabel.Content = plot.Title();
                        this.RootGrid.Visibility = System.Windows.Visibility.Visible;
                    } else {
                        this.RootGrid.Visibility = System.Windows.Visibility.Collapsed;
                    }
                }

                // OnStopRequested fires only when the item count changes, not on every tick.
                int count = plot.ItemCount();
                if (count != this.retryCount) {
                    this.retryCount = count;
                    this.OnStopRequested(this.retryCount);
                }

                // With no items the button is always disabled. Otherwise it is enabled only while
                // the plot is not ready.
                if (this.retryCount >= 1) {
                    this.KeyButtonThree.IsEnabled = !plot.IsReady();
                } else {
                    this.KeyButtonThree.IsEnabled = false;
                }

                // The zoom factor is shown as a percentage offset from 100. For example, a Zoom()
                // of 0.25 gives 125 and a Zoom() of -0.5 gives 50. The cast truncates toward zero.
                int percent = 100 + (int)(plot.Zoom() * 100d);
                this.StatusText.Text = percent.ToString() + StringDecoder.DecryptString(1890623866);
                this.ApplyItemState(plot);
            }

            this.filterModel.Tool().Source().Refresh();
            // This undoes the increment made by whoever queued this refresh. An exception thrown
            // earlier in this method would skip it and leave the counter raised.
            this.attemptCount--;
        }

        void OnDoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            DispatchWorkItem refresh = new DispatchWorkItem(this.InitializeLayout);
            // The loop runs until isBusy is cleared or the application starts shutting down. Each
            // pass queues at most one refresh, because attemptCount stays at 1 or more until
            // RefreshDisplay has run and decremented it.
            while (this.isBusy && !AppInfo.IsShuttingDown())
            {
                // A refresh is still pending on the UI thread, so the worker yields instead of
                // queuing another. This keeps dispatcher work from piling up when the UI is slower
                // than the 100 ms cadence.
                if (this.attemptCount >= 1)
                {
                    ThreadHelper.Yield();
                    continue;
                }
                // The worker raises the counter here, before the call is queued, and the
                // RefreshDisplay it queues lowers it again. This pairing must stay balanced, or
                // the loop either stalls or floods the dispatcher.
                this.attemptCount++;
                // Queued at Send priority, so the refresh runs ahead of other pending dispatcher
                // work.
                GeometryBundle.InvokeAsync(Vector3Extensions.GetDispatcher(this, 704, 767), System.Windows.Threading.DispatcherPriority.Send, refresh, 132, 183);
                ThreadHelper.Sleep(100);
            }
            // This runs only after the loop has ended, once isBusy is false or shutdown has begun.
            DispatchWorkItem connect = new DispatchWorkItem(this.ConnectControl);
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, connect);
        }

        public void SetDataSource(IEditable source)
        {
            // The cast throws if the source is not a ViewportController. There is no null check,
            // so a null source makes the refresh fail later at Tool().
            this.filterModel = (ViewportController)(object)source;
        }
    }
}
