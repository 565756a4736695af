/*
 * Groups the image assets of an AssetFolder into an album list, shows thumbnails for the chosen
 * album and reports the chosen asset's model index through the Changed event. The constructor
 * builds the album entries and subscribes to DocumentManager, whose notifications relabel the
 * window and refill the Inspector rows. Picking a thumbnail stores the index and raises Changed,
 * while setting SelectedIndex drives both lists the other way through updateSelection. Editing an
 * Inspector row writes a PropertyBag2 setting and also raises Changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Geometry {
	public partial class BrowserWindow : Window {

		private AssetFolder			mModel;
		/// <summary>
		/// Distinct album keys in insertion order, used only to keep duplicate entries out of
		/// AlbumList.
		/// </summary>
		private List<string>		mGroups;
		/// <summary>
		/// Index into mModel, with no range check here; updateSelection indexes the model with it
		/// directly.
		/// </summary>
		private int					mSelectedIndex;
		private EventHandler		EventSelectedIndexChanged;


		public int SelectedIndex {
			get {
				return this.mSelectedIndex;
			}
			// Before the window is loaded updateSelection returns early, so an index set then only
			// reaches the lists on a later updateSelection call, such as RefreshButton_Click.
			set {
				this.mSelectedIndex = value;
				this.updateSelection();
			}
		}
		public event EventHandler Changed {
			// If another thread swapped the delegate between the read and the exchange,
			// CompareExchange returns that newer value, and the loop combines again on it so
			// neither subscription is lost.
			add {
				EventHandler handler1;
				EventHandler comparand = this.EventSelectedIndexChanged;
				do {
					handler1 = comparand;
					EventHandler handler2 = (EventHandler) Delegate.Combine(handler1, value);
					comparand = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.EventSelectedIndexChanged, handler2, handler1);
				}
				while (comparand != handler1);
			}
			remove {
				EventHandler handler1;
				EventHandler comparand = this.EventSelectedIndexChanged;
				do {
					handler1 = comparand;
					EventHandler handler2 = (EventHandler) Delegate.Remove(handler1, value);
					comparand = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.EventSelectedIndexChanged, handler2, handler1);
				}
				while (comparand != handler1);
			}
		}
		protected void OnChanged(EventArgs e) {
			if (this.EventSelectedIndexChanged != null)
				this.EventSelectedIndexChanged(this, e);
		}


		public BrowserWindow(AssetFolder model) {
			this.InitializeComponent();
			this.mGroups = new List<string>();
			this.mModel = model;

			// Assets whose derived key is equal share one AlbumList entry. The key is kept in the
			// item's Tag so later handlers can match assets by string.
			foreach (ImageAsset imageAsset in model) {
				string group = StringExtensions2.TakeBeforeMatch(imageAsset.Source(), @"script\");
				group = StringExtensions2.SkipPast(group, @"\icon\");
				if (!this.mGroups.Contains(group)) {
					ListBoxItem outer = new ListBoxItem();
					ListBoxItem listBoxItem = outer;
					Label label = new Label();
					label.Margin = new Thickness(2.5, 0.0, 2.5, 0.0);
					label.Content = group;
					listBoxItem.Content = label;
					outer.Tag = group;
					this.mGroups.Add(group);
					this.AlbumList.Items.Add(outer);
				}
			}
			// The handler only fires on later notifications, so it is also called once directly to
			// label the window now.
			DocumentManager.Instance.AddSaved(new EventHandler(this.ApplicationLanguagechanged));
			this.ApplicationLanguagechanged(DocumentManager.Instance, EventArgs.Empty);
		}

		private void ApplicationLanguagechanged(object sender, EventArgs e) {
			this.Title = DocumentManager.Instance.Text("ォブジェクト一覧");
			this.CloseButton.Content = DocumentManager.Instance.Text("フィルタ");
			this.ApplyButton.Content = DocumentManager.Instance.Text(StringDecoder.DecodeString(1390533283));
			// The three rows are added in a fixed order that onRadioButton_Checked relies on when
			// it maps a row index to a setting.
			this.Inspector.RebuildRows(-1);
			this.Inspector.AddImageItem(DocumentManager.Instance.Text("はい"), PropertyBag2.Instance.GetColorOrDefault("No", LinePrimitive.GetNamedColor(270, 297)), -1);
			this.Inspector.AddImageItem(DocumentManager.Instance.Text("いいえ"), PropertyBag2.Instance.GetColorOrDefault("Yes", OperationList.GetNamedColor(341, 299)), -1);
			this.Inspector.AddShapeItem(DocumentManager.Instance.Text("背景にあるオブジェクトの選択"), PropertyBag2.Instance.GetBoolOrDefault("Title", false), -1);
		}

		private void OnClick(object sender, RoutedEventArgs e) {
			this.Close();
		}

		private void Filter_OnClick(object sender, RoutedEventArgs e) {
			System.Diagnostics.Process.Start(this.mModel.FolderPath());
		}

		private void AlbumList_OnChanged(object sender, SelectionChangedEventArgs e) {
			// Selection events raised before the window is loaded are ignored.
			if (!this.IsLoaded)
				return;
			if (this.AlbumList.SelectedItem == null)
				return;

			this.ThumbnailList.Items.Clear();
			List<ImageAsset> failed = new List<ImageAsset>();

			foreach (ImageAsset imageAsset in this.mModel) {
				string group = StringExtensions2.TakeBeforeMatch(imageAsset.Source(), StringDecoder.DecryptString(428062868));
				group = StringExtensions2.SkipPast(group, @"script\");
				if (string.Equals(group, ((ListBoxItem) this.AlbumList.SelectedItem).Tag.ToString())) {
					// A malformed source URI or an unreadable image throws here, and the asset is
					// collected instead of shown.
					try {
						ListBoxItem listBoxItem = new ListBoxItem();
						StackPanel panel = new StackPanel();
						panel.Width = 120.0;
						panel.Height = 100.0;
						Image image = new Image();
						image.Width = 100.0;
						image.Height = 70.0;
						image.Margin = new Thickness(0.0, 5.0, 0.0, 5.0);
						image.HorizontalAlignment = HorizontalAlignment.Center;
						Uri uri = new Uri(imageAsset.Source());
						BitmapImage bitmap = new BitmapImage();
						bitmap.BeginInit();
						bitmap.UriSource = uri;
						bitmap.EndInit();
						image.Source = bitmap;
						panel.Children.Add(image);
						TextBlock textBlock = new TextBlock();
						textBlock.Text = StringExtensions2.GetParent(imageAsset.Source());
						textBlock.HorizontalAlignment = HorizontalAlignment.Center;
						panel.Children.Add(textBlock);
						listBoxItem.Content = panel;
						listBoxItem.Tag = imageAsset;
						this.ThumbnailList.Items.Add(listBoxItem);
					}
					catch {
						failed.Add(imageAsset);
					}
				}
			}

			// Removal waits until the foreach over mModel has finished, so the collection is not
			// changed while it is being enumerated.
			foreach (ImageAsset imageAsset in failed)
				this.mModel.Remove(imageAsset);
		}

		private void List_OnChanged(object sender, SelectionChangedEventArgs e) {
			ImageAsset imageAsset = null;

			if (!this.IsLoaded)
				return;
			if (this.ThumbnailList.SelectedItem == null)
				return;
			imageAsset = ((ListBoxItem) this.ThumbnailList.SelectedItem).Tag as ImageAsset;
			// Assigns the field rather than the property, so the lists are not re-synced from
			// inside their own selection event.
			this.mSelectedIndex = this.mModel.IndexOf(imageAsset);
			this.OnChanged(EventArgs.Empty);
		}

		private void updateSelection() {
			if (!this.IsLoaded)
				return;

			ImageAsset current = this.mModel[this.mSelectedIndex];
			string targetValue = StringExtensions2.TakeBeforeMatch(current.Source(), @"script\");
			string group = StringExtensions2.SkipPast(targetValue, @"\icon\");

			int index1 = 0;
			// Setting AlbumList.SelectedIndex to a different album fires AlbumList_OnChanged,
			// which rebuilds ThumbnailList before the second loop searches it. If no album
			// matches, the album selection stays as it was.
			foreach (ListBoxItem listBoxItem in this.AlbumList.Items) {
				if (string.Equals(group, (string) listBoxItem.Tag)) {
					this.AlbumList.SelectedIndex = index1;
					break;
				}
				++index1;
			}

			index1 = 0;
			foreach (ListBoxItem listBoxItem in this.ThumbnailList.Items) {
				// Matches by reference, so only the same ImageAsset instance from mModel is
				// selected.
				if (listBoxItem.Tag as ImageAsset == current) {
					this.ThumbnailList.SelectedIndex = index1;
					break;
				}
				++index1;
			}
		}

		private void RefreshButton_Click(object sender, RoutedEventArgs e) {
			this.updateSelection();
			this.Inspector.Reload();
		}

		private void onRadioButton_Checked(object sender, EventArgs e) {
			ValueEditor valueEditor = sender as ValueEditor;
			// Rows 0 and 1 hold colors and row 2 a bool; any other index writes nothing but still
			// raises Changed. Each cast throws if the editor's value is not of that type.
			int rowIndex = this.Inspector.IndexOfItem(valueEditor);

			if (rowIndex == 0)
				PropertyBag2.Instance.SetValue(StringDecoder.DecryptString4(1188681663), (Color)valueEditor.Value());
			if (rowIndex == 1)
				PropertyBag2.Instance.SetValue(StringDecoder.DecryptString2(920046628), (Color)valueEditor.Value());
			if (rowIndex == 2)
				PropertyBag2.Instance.SetValue("Title", (bool)valueEditor.Value());
			this.OnChanged(EventArgs.Empty);
		}
	}
}
