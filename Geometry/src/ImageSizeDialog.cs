/*
 * Lets the user choose an image, previews it, and edits its physical width and height in
 * millimetres or inches, along with a pixel height, pixel width and dpi, all saved to and loaded
 * from PropertyBag2. Loading an image (at startup from the saved path, or through Browse) fills
 * the width and height boxes from the bitmap's pixel count and dpi. When unitsCheckBox is checked,
 * editing one of the two boxes rescales the other by the image's aspect ratio. Edits to width,
 * height, pixel height or dpi refresh a count shown in infoLabel. Closing always saves the
 * settings, then sets DialogResult from the accepted flag.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace Geometry {
	/// <summary>
	/// DlgScale.xaml の相互作用ロジック
	/// </summary>
	public partial class ImageSizeDialog : Window {

		/// <summary>
		/// Each numeric property parses its box's current text on every read, passing 0 as the
		/// fallback value.
		/// </summary>
		public double WidthMm {
			get { return ValueConverter.ToDouble(widthBox.Text, 0d); }
		}

		public double HeightMm {
			get { return ValueConverter.ToDouble(heightBox.Text, 0d); }
		}

		public double PixelHeight {
			get { return ValueConverter.ToDouble(pixelHeightBox.Text, 0d); }
		}

		public int Dpi {
			get { return ValueConverter.ToInt32(dpiBox.Text, 0); }
		}

		public double PixelWidth {
			get { return ValueConverter.ToDouble(pixelWidthBox.Text, 0d); }
		}

		public string ImagePath {
			get {
				return imagePathBox.Text;
			}
		}

		public bool IsRatioLocked {
			get { return (keepRatioCheckBox.IsChecked == true); }
		}

		/// <summary>
		/// Set by OK, Return or Cancel/Escape; OnClosing copies it into DialogResult, so closing
		/// any other way yields false.
		/// </summary>
		bool accepted = false;

		bool useMillimeters;

		/// <summary>
		/// While true, the width and height TextChanged handlers skip rescaling the opposite box,
		/// which stops the two handlers from triggering each other.
		/// </summary>
		bool isSyncing;

		/// <summary>
		/// Reentrancy guard: UpdateCount writes pixelHeightBox, whose TextChanged handler calls
		/// UpdateCount again.
		/// </summary>
		bool isCalculating;

		/// <summary>
		/// Aspect ratios taken from the bitmap in ReadImageSize, used to derive one side from the
		/// other.
		/// </summary>
		double widthPerHeight;

		double heightPerWidth;

		double widthValue;

		double heightValue;

		/// <summary>
		/// The unit mode is fixed for the dialog's lifetime and chooses the unit text in ApplyTexts
		/// and the scale used in ReadImageSize.
		/// </summary>
		public ImageSizeDialog(bool useMillimeters)
		{
			this.useMillimeters = useMillimeters;
			InitializeComponent();
			if (Metrics.GetSystemName().ToUpper().Contains(StringDecoder.DecodeString2(417595507))) this.WindowStyle = WindowStyle.ToolWindow;
			this.ApplyTexts();
			this.LoadSettings();
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			// Ctrl+Space toggles between a ToolWindow frame and no frame, changing Height by 20 to
			// make up for the title bar; the switch to no frame is skipped on some systems.
			if (e.Key == Key.Space) {
				if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control) {
					if (this.WindowStyle == WindowStyle.None) {
						this.WindowStyle = WindowStyle.ToolWindow;
						this.Height += 20;
					}
					else if (!Metrics.GetSystemName().ToUpper().Contains(StringDecoder.DecryptString3(871140196))) {
						this.WindowStyle = WindowStyle.None;
						this.Height -= 20;
					}
					e.Handled = true;
				}
			}
			base.OnKeyDown(e);
		}

		void LoadSettings()
		{
			AppPaths.BeginUpdate(false);
			// Pixel height is read from a second key when the first is absent, and defaults to
			// 0.008 when neither exists.
			this.pixelHeightBox.Text = PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.DecodeString2(417595506), PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.DecodeString2(417595509), 0.008)).ToString();
			this.dpiBox.Text = PropertyBag2.Instance.GetIntOrDefault(StringDecoder.DecodeString4(978986865), 2).ToString();
			this.imagePathBox.Text = PropertyBag2.Instance.GetStringOrDefault(StringDecoder.DecryptString(428062840), StringDecoder.DecodeString4(978986909));
			// The default pixel width depends on the unit mode: 5 for millimetres, 0.2 otherwise.
			this.pixelWidthBox.Text = PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.DecryptString4(1188681614), this.useMillimeters ? 5d : 0.2).ToString();
			this.keepRatioCheckBox.IsChecked = PropertyBag2.Instance.GetBoolOrDefault(StringDecoder.ResolveCachedString(1265196921), true);
			AppPaths.EndUpdate(false);
			// A preview is only loaded when the saved path still exists on disk, so a stale path
			// leaves the size boxes as they were.
			if (File.Exists(this.imagePathBox.Text)) {
				this.previewImage.Source = new BitmapImage(new Uri(this.imagePathBox.Text));
				this.ReadImageSize();
			}
		}

		void SaveSettings()
		{
			AppPaths.BeginUpdate(false);
			// Runs from OnClosing whether the dialog was accepted or cancelled, so edits are
			// stored either way.
			PropertyBag2.Instance.SetValue(StringDecoder.DecodeText(1401822853), this.PixelHeight);
			PropertyBag2.Instance.SetValue(StringDecoder.DecryptString3(871140219), this.Dpi);
			PropertyBag2.Instance.SetValue(StringDecoder.DecodeString(1390533307), this.imagePathBox.Text);
			PropertyBag2.Instance.SetValue(StringDecoder.DecryptString(428062841), this.PixelWidth);
			PropertyBag2.Instance.SetValue(StringDecoder.DecryptString2(920047052), this.keepRatioCheckBox.IsChecked == true);
			AppPaths.EndUpdate(false);
		}

		void ApplyTexts()
		{
			// The unit text is substituted into the placeholder of the path, width, height and
			// unit labels.
			string unitName = StringDecoder.DecodeText(1401822854);
			if (!this.useMillimeters)
				unitName = StringDecoder.DecryptString2(920047055);
			this.okButton.Content = DocumentManager.Instance.GetText(StringDecoder.ResolveCachedString(1265196977));
			this.cancelButton.Content = DocumentManager.Instance.GetText(StringDecoder.DecodeString3(1596659399));
			this.titleLabel.Content = DocumentManager.Instance.GetText(StringDecoder.DecodeString4(978986864));
			this.imagePathLabel.Content = DocumentManager.Instance.GetText(StringDecoder.DecryptString4(1188681601)).Replace(StringDecoder.DecryptString4(1188681630), unitName);
			this.widthLabel.Content = DocumentManager.Instance.GetText(StringDecoder.DecryptString3(871140218)).Replace(StringDecoder.DecryptString3(871140200), unitName);
			this.heightLabel.Content = DocumentManager.Instance.GetText(StringDecoder.DecodeString4(978986871)).Replace(StringDecoder.DecodeString4(978986827), unitName);
			this.statusLabel.Content = DocumentManager.Instance.GetText(StringDecoder.DecodeText(1401822855));
			this.unitLabel.Content = DocumentManager.Instance.GetText(StringDecoder.DecodeString(1390533306)).Replace(StringDecoder.DecodeString(1390533301), unitName);
			this.keepRatioCheckBox.Content = DocumentManager.Instance.GetText(StringDecoder.DecryptString4(1188681600));
			this.unitsCheckBox.Content = DocumentManager.Instance.GetText(StringDecoder.DecryptString3(871140217));
		}

		private void OnPathKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Escape) {
				this.accepted = false;
				this.Close();
			} else if (e.Key == Key.Return) {
				this.accepted = true;
				this.Close();
			}
		}

		void OnVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// Each time the dialog becomes visible, keyboard focus goes to the path box.
			if (this.Visibility == System.Windows.Visibility.Visible) {
				this.Height = this.imagePathBox.Height;
				this.imagePathBox.Focus();
			}
		}

		void OnOkClick(object sender, RoutedEventArgs e)
		{
			this.accepted = true;
			this.Close();
		}

		private void OnCancelClick(object sender, RoutedEventArgs e)
		{
			this.accepted = false;
			this.Close();
		}

		public void SelectPathText()
		{
			this.imagePathBox.SelectionStart = 0;
			this.imagePathBox.SelectionLength = this.imagePathBox.Text.Length;
			this.imagePathBox.Focus();
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			this.SelectPathText();
			ControlHelpers.Initialize();
			if (Metrics.GetSystemName().ToUpper().Contains(StringDecoder.DecodeString3(1596659260))) {
				this.Height = (this.Height + (20.0));
			}
		}

		private void OnClosing(object sender, CancelEventArgs e)
		{
			this.SaveSettings();
			this.DialogResult = this.accepted;
		}

		private void OnBrowseClick(object sender, RoutedEventArgs e)
		{
			Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();

			dialog.Filter = StringDecoder.DecodeString2(417595508);

			Nullable<bool> result = dialog.ShowDialog();
			if ((result == true)) {
				this.imagePathBox.Text = dialog.FileName;
				this.previewImage.Source = new BitmapImage(new Uri(dialog.FileName));
				this.ReadImageSize();
			}
		}

		private void OnSizeChanged(object sender, SizeChangedEventArgs e)
		{
			// Keeps the preview 20 units narrower than the root grid whenever the window is
			// resized.
			this.previewBorder.Width = (this.rootGrid.ActualWidth - 20);
		}

		private void ReadImageSize()
		{
			Cursor previousCursor = this.Cursor;
			this.Cursor = Cursors.Wait;
			isSyncing = true;
			AppPaths.BeginUpdate(false);
			BitmapImage image = ((BitmapImage)this.previewImage.Source);
			// Ratios use the bitmap's Width and Height, while the sizes below come from pixel
			// counts divided by dpi.
			this.widthPerHeight = (image.Width / image.Height);
			this.heightPerWidth = (image.Height / image.Width);
			this.widthValue = image.Width;
			this.heightValue = image.Height;
			if (this.useMillimeters)
			{
				// Pixel count over dpi gives inches, and 25.4 converts to millimetres: 960 px at
				// 96 dpi is 10 in, which is 254 mm. Inches are rounded to 4 places, millimetres to
				// 2.
				this.widthValue = Math.Round(image.PixelWidth / image.DpiX * 25.4, 2);
				this.heightValue = Math.Round(image.PixelHeight / image.DpiY * 25.4, 2);
			}
			else
			{
				this.widthValue = Math.Round(image.PixelWidth / image.DpiX, 4);
				this.heightValue = Math.Round(image.PixelHeight / image.DpiY, 4);
			}
			// Writing these boxes fires their TextChanged handlers; isSyncing keeps each from
			// overwriting the other box.
			this.widthBox.Text = this.widthValue.ToString();
			this.heightBox.Text = this.heightValue.ToString();
			AppPaths.EndUpdate(false);
			isSyncing = false;
			// Silent mode, so loading an image never shows the warning even if the pixel height
			// has to be raised.
			this.UpdateCount(true);
			this.Cursor = previousCursor;
		}

		private static void NormalizeText(TextBox box, string oldValue, string newValue)
		{
			string text = box.Text.Replace(oldValue, newValue);
			// The early return matters because assigning Text fires the same TextChanged handler
			// again; once the text has no oldValue left, the recursion stops.
			if (text == box.Text) return;
			int caret = box.CaretIndex;
			box.Text = text;
			// The caret is clamped because the replacement can shorten the text.
			box.CaretIndex = Math.Min(caret, text.Length);
		}

		private void OnPixelWidthChanged(object sender, TextChangedEventArgs e)
		{
			// Pixel width edits are normalised but, unlike the other boxes, do not refresh the
			// count.
			NormalizeText(pixelWidthBox, StringDecoder.DecodeString(1390533202), StringDecoder.DecodeString3(1596659448));
		}

		private void OnDpiChanged(object sender, TextChangedEventArgs e)
		{
			NormalizeText(dpiBox, StringDecoder.DecodeString4(978986870), StringDecoder.DecryptString(428062870));
			UpdateCount();
		}

		private void OnPixelHeightChanged(object sender, TextChangedEventArgs e)
		{
			NormalizeText(pixelHeightBox, StringDecoder.DecryptString2(920047054), StringDecoder.DecryptString4(1188681545));
			UpdateCount();
		}

		private void OnHeightChanged(object sender, TextChangedEventArgs e)
		{
			NormalizeText(heightBox, StringDecoder.DecodeString2(417595511), StringDecoder.DecodeText(1401822872));
			// heightValue is refreshed even when syncing, so it always follows the box.
			heightValue = this.HeightMm;
			if ((this.isSyncing == false) && (unitsCheckBox.IsChecked == true))
			{
				AppPaths.BeginUpdate(false);
				widthValue = (widthPerHeight * heightValue);
				this.isSyncing = true;
				this.widthBox.Text = widthValue.ToString();
				this.isSyncing = false;
				AppPaths.EndUpdate(false);
			}
			this.UpdateCount();
		}

		private void OnWidthChanged(object sender, TextChangedEventArgs e)
		{
			NormalizeText(widthBox, StringDecoder.DecryptString3(871140216), StringDecoder.ResolveCachedString(1265196938));
			widthValue = this.WidthMm;
			if ((this.isSyncing == false) && (unitsCheckBox.IsChecked == true))
			{
				AppPaths.BeginUpdate(false);
				heightValue = (heightPerWidth * widthValue);
				this.isSyncing = true;
				this.heightBox.Text = heightValue.ToString();
				this.isSyncing = false;
				AppPaths.EndUpdate(false);
			}
			this.UpdateCount();
		}

		private void UpdateCount(bool silent = false)
		{
			if (isCalculating == false)
			{
				isCalculating = true;
				// Any missing image or a zero or unparsable size leaves infoLabel unchanged.
				if ((previewImage != null) && (previewImage.Source != null) && this.PixelHeight > 0 && this.WidthMm > 0 && this.HeightMm > 0)
				{
					// Starts above the limit so that, if the calculation throws, the label shows
					// 500001.
					int count = 500001;
					try
					{
						bool warn = false;
						while (true)
						{
							double scaleX = this.WidthMm / previewImage.Source.Width;
							double scaleY = this.HeightMm / previewImage.Source.Height;
							// Count is cells across times cells down. With a 100×50 source,
							// WidthMm 100, HeightMm 50 and PixelHeight 0.1, both scales are 1,
							// both steps 0.1, and the count is 1000 × 500 = 500000, which is
							// accepted. At 0.05 it would be 2000000.
							double stepX = this.PixelHeight / scaleX;
							double stepY = this.PixelHeight / scaleY;
							count = (int)Math.Min(previewImage.Source.Width / stepX * (previewImage.Source.Height / stepY), int.MaxValue);
							if ((count <= 500000))
							{
								break;
							}
							AppPaths.BeginUpdate(false);
							// Raises the pixel height by 0.1% per pass until the count fits; the
							// new text re-enters UpdateCount, which the isCalculating guard turns
							// into a no-op.
							this.pixelHeightBox.Text = (this.PixelHeight * 1.001).ToString();
							warn = !silent;
							AppPaths.EndUpdate(false);
						}
						if (warn)
						{
							MessageBox.Show(DocumentManager.Instance.GetText(StringDecoder.DecodeString4(978986869)), DocumentManager.Instance.GetText(StringDecoder.DecryptString(428062846)), MessageBoxButton.OK, MessageBoxImage.Stop);
						}
					}
					catch
					{
					}
					// Shows the final count in infoLabel, in place of the text's placeholder.
					this.infoLabel.Content = DocumentManager.Instance.GetText(StringDecoder.DecodeString4(978986868)).Replace(StringDecoder.DecodeString4(978986827), count.ToString());
				}
				isCalculating = false;
			}
		}
	}
}
