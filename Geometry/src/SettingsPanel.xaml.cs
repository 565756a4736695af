/*
 * Builds a settings panel whose code-behind mirrors the state of a viewport engine into labels,
 * check editors and text boxes. The panel's background is an image brush over a D3DImage, and a
 * Direct3DRenderer is created alongside it. Refreshes arrive either from a 100 ms DispatcherTimer
 * through RefreshFrame or from a background worker that posts layout work to the UI dispatcher. A
 * shared retryCount is raised before each update and lowered when UpdateView finishes.
 * SetViewModel must supply the controller before any refresh runs, because UpdateView reads it on
 * every call. Language changes re-run InitializeLabels so captions follow the current resources.
 */
#pragma warning disable 1591
namespace Geometry {
	
	
	public partial class SettingsPanel : System.Windows.Controls.ContentControl, System.Windows.Markup.IComponentConnector
	{
		public SettingsPanel()
		{
			// The D3DImage is created before InitializeComponent, so the surface object already
			// exists by the time the background brush is built from it below.
			this.surfaceImage = new System.Windows.Interop.D3DImage();
			this.InitializeComponent();
			this.renderer = new Direct3DRenderer();
			
			// Painting the root grid with an ImageBrush over surfaceImage makes whatever is
			// presented to the D3DImage appear as the panel's background.
			this.rootGrid.Background = new System.Windows.Media.ImageBrush(this.surfaceImage);
			// The timer is wired and given its 100 ms interval here, but it is not started, so no
			// ticks arrive until something calls Start on it.
			this.refreshTimer = new System.Windows.Threading.DispatcherTimer();
			this.refreshTimer.Tick += new System.EventHandler(this.OnTimerTick);
			this.refreshTimer.Interval = System.TimeSpan.FromMilliseconds(100);
			// Only DoWork is attached; the worker does nothing until RunWorkerAsync is called.
			this.worker = new System.ComponentModel.BackgroundWorker();
			this.worker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.OnDoWork);
			// Subscribing to the localizer means every language switch calls OnSettingsChanged,
			// which reloads all localized captions.
			global::Geometry.Localizer.ResourceLookup.AddLanguageChanged(new System.EventHandler(this.OnSettingsChanged));
			System.TimeSpan zero = System.TimeSpan.FromMilliseconds(0);
			// The elapsed display starts from a zero TimeSpan formatted the same way UpdateView
			// formats real times, so the first refresh only rewrites it once the time has moved.
			this.elapsedText.Text = string.Concat(zero.Hours.ToString(global::Geometry.StringDecoder.DecryptString(65597152)), global::Geometry.StringDecoder.DecodeString5(1122166645), zero.Minutes.ToString(global::Geometry.StringDecoder.DecodeString2(673209600)), global::Geometry.StringDecoder.ResolveString(1296867004), zero.Seconds.ToString(global::Geometry.StringDecoder.DecodeString5(1122166426)));
			this.remainingText.Text = global::Geometry.StringDecoder.DecodeString2(673209408);
			this.volumeText.Text = global::Geometry.StringDecoder.DecodeString4(877433946);
			this.xEditor.Header.Content = global::Geometry.StringDecoder.Decode(1825513560);
			this.yEditor.Header.Content = global::Geometry.StringDecoder.DecodeString3(1419167300);
			// Chained assignment gives three controls the same initial text in one statement; the
			// next lines do the same for the other groups of three.
			this.brightnessText.Text = this.sizeCaption.Text = this.rotationCaption.Text = global::Geometry.StringDecoder.DecodeString4(877434156);
			this.contrastText.Text = this.offsetCaption.Text = this.yawLabel.Text = global::Geometry.StringDecoder.ResolveString3(1195819930);
			this.gammaText.Text = this.yLabel.Text = this.rollCaption.Text = global::Geometry.StringDecoder.DecodeString5(1122166427);
			this.brightnessLabel.Text = this.offsetLabel.Text = this.pitchLabel.Text = global::Geometry.StringDecoder.DecodeString2(673209603);
			this.contrastLabel.Text = this.xLabel.Text = this.rollLabel.Text = global::Geometry.StringDecoder.DecodeString3(1419167731);
			this.gammaLabel.Text = this.zLabel.Text = this.scaleLabel.Text = global::Geometry.StringDecoder.DecodeString4(877434147);
			// The panel starts out flagged as busy.
			this.isBusy = true;
			// A stored flag read with a default of false decides whether the two optional controls
			// are shown; with no stored value they stay visible.
			if ((global::Geometry.FontFactory.Api.ReadFlag(global::Geometry.StringDecoder.DecodeString3(1419167545), false))) {
				this.ItemToggleFive.Visibility = System.Windows.Visibility.Hidden;
				this.ButtonSix.Visibility = System.Windows.Visibility.Hidden;
			}
			else {
				this.ItemToggleFive.Visibility = System.Windows.Visibility.Visible;
				this.ButtonSix.Visibility = System.Windows.Visibility.Visible;
			}
			this.colorToggle4.Visibility = System.Windows.Visibility.Hidden;
			// Adding Environment.TickCount to the mutex name makes the name differ between
			// instances created at different moments, and passing false means the mutex is created
			// without being owned.
			this.instanceMutex = new System.Threading.Mutex(false, global::Geometry.StringDecoder.DecodeString(1266591492) + System.Environment.TickCount);
		}
		/// <summary>
		/// Each caption is fetched from the localizer by key, so calling this again after a
		/// language change replaces every caption with its newly translated text.
		/// </summary>
		public void InitializeLabels()
		{
			this.titleText.Text = global::Geometry.Localizer.ResourceLookup.GetString(global::Geometry.StringDecoder.DecodeString2(673209602));
			this.durationText.Text = global::Geometry.Localizer.ResourceLookup.GetString(global::Geometry.StringDecoder.DecodeString4(877434146));
			this.speedLabel.Text = global::Geometry.Localizer.ResourceLookup.GetString(global::Geometry.StringDecoder.DecodeString5(1122166116));
			this.xEditor.Caption = global::Geometry.Localizer.ResourceLookup.GetString(global::Geometry.StringDecoder.DecodeString3(1419167730));
			this.yEditor.Caption = global::Geometry.Localizer.ResourceLookup.GetString(global::Geometry.StringDecoder.ResolveString3(1195819933));
			this.zEditor.Caption = global::Geometry.Localizer.ResourceLookup.GetString(global::Geometry.StringDecoder.DecodeString2(673209725));
			this.scaleEditor.Caption = global::Geometry.Localizer.ResourceLookup.GetString(global::Geometry.StringDecoder.DecodeString4(877434145));
			this.gainLabel.Text = global::Geometry.Localizer.ResourceLookup.GetString(global::Geometry.StringDecoder.DecodeString5(1122166117));
			this.editorLabel.Text = global::Geometry.Localizer.ResourceLookup.GetString(global::Geometry.StringDecoder.DecodeString3(1419167629));
			this.captionText.Text = global::Geometry.Localizer.ResourceLookup.GetString(global::Geometry.StringDecoder.ResolveString3(1195819932));
			this.sizeLabel.Text = global::Geometry.Localizer.ResourceLookup.GetString(global::Geometry.StringDecoder.DecodeString2(673209724));
			this.volumeLabel.Text = global::Geometry.Localizer.ResourceLookup.GetString(global::Geometry.StringDecoder.DecodeString4(877434144));
			this.widthLabel.Text = global::Geometry.Localizer.ResourceLookup.GetString(global::Geometry.StringDecoder.DecodeString5(1122166118));
		}
		
		private void OnSettingsChanged(object sender, System.EventArgs e)
		{
			this.InitializeLabels();
		}
		
		private void OnTimerTick(object sender, System.EventArgs e)
		{
			this.RefreshFrame();
		}

		/// <summary>
		/// retryCount is raised before the update and lowered at the end of UpdateView, so it is
		/// nonzero only while an update is running or pending.
		/// </summary>
		public void RefreshFrame()
		{
			this.retryCount++;
			this.UpdateView();
		}

		/// <summary>
		/// Copies engine state into the controls, writing each Text only when the new string
		/// differs, so unchanged values cause no redundant property updates.
		/// </summary>
		private void UpdateView()
		{
			string text = null;
			bool checkedState = false;
			System.TimeSpan elapsed;
			System.Windows.Media.Media3D.Point3D origin;
			string format;
			CamOperation operation;
			ModelView view = null;
			int count;
			text = global::Geometry.StringDecoder.ResolveString(1296867048);
			checkedState = false;
			bool closed = this.controller.Engine.IsClosed();
			this.xEditor.SetChecked(closed);
			this.ItemToggleOne.IsChecked = closed;
			this.yEditor.SetChecked(this.controller.Engine.IsVisible());
			this.zEditor.SetChecked(this.controller.Engine.IsTransparent());
			this.scaleEditor.SetChecked(!this.controller.Engine.IsReady());
			elapsed = this.controller.Engine.ElapsedTime();
			text = string.Concat(elapsed.Hours.ToString(global::Geometry.StringDecoder.DecodeString5(1122166426)), global::Geometry.StringDecoder.DecodeString4(877434108), elapsed.Minutes.ToString(global::Geometry.StringDecoder.DecodeString4(877434151)), global::Geometry.StringDecoder.DecodeString2(673209539), elapsed.Seconds.ToString(global::Geometry.StringDecoder.DecodeString2(673209600)));
			if (this.elapsedText.Text != text) {
				this.elapsedText.Text = text;
			}
			// The width is rounded to four decimals before display, so 1.234567 shows as 1.2346
			// and noise beyond that digit does not cause the label to be rewritten.
			double rounded = System.Math.Round(this.controller.Engine.ModelWidth(), 4);
			text = rounded.ToString();
			if (this.remainingText.Text != text) {
				this.remainingText.Text = text;
			}
			// Each check editor is set again only when its current state differs from the engine
			// flag; the scale editor shows the inverse of IsReady.
			checkedState = this.controller.Engine.IsClosed();
			if (this.xEditor.GetChecked() == checkedState) {
			} else {
				this.xEditor.SetChecked(checkedState);
			}
			checkedState = this.controller.Engine.IsVisible();
			if (this.yEditor.GetChecked() == checkedState) {
			} else {
				this.yEditor.SetChecked(checkedState);
			}
			checkedState = this.controller.Engine.IsTransparent();
			if (checkedState == this.zEditor.GetChecked()) {
			} else {
				this.zEditor.SetChecked(checkedState);
			}
			checkedState = !this.controller.Engine.IsReady();
			if (checkedState == this.scaleEditor.GetChecked()) {
			} else {
				this.scaleEditor.SetChecked(checkedState);
			}
			origin = this.controller.Engine.Origin();
			// The number format for all coordinates depends on whether the engine reports itself
			// as sorted, so origin and bounds always use one format together.
			if (this.controller.Engine.IsSorted()) {
				format = global::Geometry.StringDecoder.ResolveString(1296867114);
			} else {
				format = global::Geometry.StringDecoder.DecodeString2(673209603);
			}
			text = origin.X.ToString(format);
			// The matching input box is overwritten only when the label's text changes, so a
			// user's edit in that box stays until the engine value itself moves.
			if (this.brightnessLabel.Text != text) {
				this.brightnessLabel.Text = text;
				this.inputA.Text = this.brightnessLabel.Text;
			}
			text = origin.Y.ToString(format);
			if (this.contrastLabel.Text != text) {
				this.contrastLabel.Text = text;
				this.heightBox.Text = this.contrastLabel.Text;
			}
			text = origin.Z.ToString(format);
			if (this.gammaLabel.Text != text) {
				this.gammaLabel.Text = text;
				this.depthBox.Text = this.gammaLabel.Text;
			}
			text = this.controller.Engine.Bounds().X.ToString(format);
			if (this.offsetLabel.Text != text) {
				this.offsetLabel.Text = text;
			}
			text = this.controller.Engine.Bounds().Y.ToString(format);
			if (this.xLabel.Text != text) {
				this.xLabel.Text = text;
			}
			text = this.controller.Engine.Bounds().Z.ToString(format);
			if (this.zLabel.Text != text) {
				this.zLabel.Text = text;
			}
			// The upper corner is the bounds position plus its size, so X = 2 and SizeX = 3
			// display 5 as the maximum.
			double maxX = this.controller.Engine.Bounds().X + this.controller.Engine.Bounds().SizeX;
			text = maxX.ToString(format);
			if (this.pitchLabel.Text != text) {
				this.pitchLabel.Text = text;
			}
			double maxY = this.controller.Engine.Bounds().Y + this.controller.Engine.Bounds().SizeY;
			text = maxY.ToString(format);
			if (this.rollLabel.Text != text) {
				this.rollLabel.Text = text;
			}
			double maxZ = this.controller.Engine.Bounds().Z + this.controller.Engine.Bounds().SizeZ;
			text = maxZ.ToString(format);
			if (this.scaleLabel.Text != text) {
				this.scaleLabel.Text = text;
			}
			// When the engine has no style, a fixed placeholder text is shown in its place.
			if ((this.controller.Engine.Style() != null)) {
				operation = this.controller.Engine.Style();
				if (this.volumeText.Text != operation.Offset) {
					this.volumeText.Text = operation.Offset;
				}
			}
			else if (this.volumeText.Text != global::Geometry.StringDecoder.ResolveString2(2082974196)) {
				this.volumeText.Text = global::Geometry.StringDecoder.DecryptString(65597405);
			}
			// Model-dependent parts are skipped while isBusy2 is set; the hover footer is also
			// left alone during resizing.
			if (this.isBusy2 == false) {
				view = this.controller.Model as ModelView;
				if (this.isResizing == false) {
					if ((view.ModelName != null)) {
						if ((view.ModelName != global::Geometry.StringDecoder.DecodeString5(1122166639))) {
							this.hoverLabel.Content = view.ModelName;
							this.footerGrid.Visibility = System.Windows.Visibility.Visible;
						}
						else {
							this.footerGrid.Visibility = System.Windows.Visibility.Hidden;
						}
					}
					else {
						this.footerGrid.Visibility = System.Windows.Visibility.Hidden;
					}
				}
				count = view.VertexCount;
				// OnExportRequested fires only when the vertex count changes, not on every tick.
				if (count != this.frameCount) {
					this.frameCount = count;
					this.OnExportRequested(this.frameCount);
				}
				// The expand button needs at least one counted vertex and a false HasVertices to
				// be enabled.
				if (this.frameCount < 1) {
					this.ExpandButtonThree.IsEnabled = false;
				}
				else {
					this.ExpandButtonThree.IsEnabled = !view.HasVertices;
				}
				// Thickness is turned into a percentage based at 100, and the cast truncates, so
				// 0.257 gives 100 + 25 = 125.
				this.TitleText.Text = (100 + (int)(view.Thickness * 100)).ToString() + global::Geometry.StringDecoder.Decode(1825513983);
				this.ApplyState(view);
			}
			// The session is locked at the end of every update, and then the counter raised by
			// RefreshFrame is lowered again.
			this.controller.Engine.Session().Lock();
			this.retryCount--;
		}
		
		/// <summary>
		/// Runs on the worker thread and touches the UI only through Dispatcher.BeginInvoke, which
		/// queues each action on the UI thread at Send priority.
		/// </summary>
		private void OnDoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
		{
			Geometry.SettingsPanel.DispatchAction layoutAction = new Geometry.SettingsPanel.DispatchAction(this.InitializeLayout);
			while (true) {
				// The loop exits as soon as isCancelled is false, or once the application reports
				// it is shutting down.
				if ((this.isCancelled == false)) {
					break;
				}
				if ((global::Geometry.AppPaths.IsShuttingDown())) {
					break;
				}
				// A layout action is queued only while retryCount is below 1, and the counter is
				// raised first, so at most one such request is counted as pending at a time; the
				// 100 ms sleep spaces those requests apart.
				if ((this.retryCount < 1)) {
					this.retryCount++;
					this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, layoutAction);
					global::Geometry.Initializer.Sleep(100);
				}
				else {
					// While a request is still counted as pending, the thread only yields instead
					// of queuing more work.
					global::Geometry.Initializer.Yield();
				}
			}
			// After the loop ends, the default state is applied once on the UI thread.
			Geometry.SettingsPanel.DispatchAction defaultAction = new Geometry.SettingsPanel.DispatchAction(this.ApplyDefaultState);
			this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, defaultAction);
		}
		/// <summary>
		/// The argument is cast through object to ViewportController, so passing any other
		/// ViewState type throws InvalidCastException.
		/// </summary>
		public void SetViewModel(ViewState state)
		{
			this.controller = (ViewportController)(object)state;
		}
	}
}
#pragma warning restore 1591
