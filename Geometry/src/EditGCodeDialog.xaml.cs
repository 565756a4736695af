/*
 * Shows an image library grouped by category, with a thumbnail list for the selected category.
 * Choosing a category rebuilds the image list from library assets whose category, cut from the
 * asset path, matches the selected category item's Tag. Choosing an image stores that asset's
 * library index in selectedIndex and raises selectionChanged. On load, SelectCurrent uses
 * selectedIndex to reselect the matching category and then the matching image.
 */
namespace Geometry
{
	using System;
	using System.Collections.Generic;
	using System.Windows;
	using System.Windows.Controls;

	public partial class MainWindow3 : System.Windows.Window
	{
		/// <summary>
		/// Source of all assets; assets whose thumbnails fail to build are removed from it when
		/// their category is shown.
		/// </summary>
		private ImageLibrary library;

		/// <summary>
		/// Index into library read by SelectCurrent without a range check, so it must be valid
		/// whenever the library is non-empty.
		/// </summary>
		private int selectedIndex;

		private System.EventHandler selectionChanged;

		/// <summary>
		/// With no subscribers the field is null and nothing is invoked.
		/// </summary>
		protected void RaiseSelectionChanged(System.EventArgs e)
		{
			if (this.selectionChanged != null)
			{
				this.selectionChanged(this, e);
			}
		}

		private void CloseButton_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			this.Close();
		}

		private void RemoveButton_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			// Starts a process on the directory path the library returns.
			System.Diagnostics.Process.Start(this.library.GetDirectory());
		}

		private void CategoryList_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			string category;
			System.Windows.Controls.ListBoxItem item;
			System.Windows.Controls.StackPanel stackPanel;
			System.Windows.Controls.Image image;
			System.Uri uri;
			System.Windows.Media.Imaging.BitmapImage bitmapImage;
			// The IsLoaded guard ignores selection events raised before the window has loaded.
			if (this.IsLoaded && this.categoryList.SelectedItem != null)
			{
				this.imageList.Items.Clear();
				List<ImageAsset> list = new List<ImageAsset>();
				foreach (ImageAsset asset in this.library)
				{
					// The category is the path segment between the last occurrences of the two
					// decoded strings.
					category = PathHelper2.SubstringBeforeLast(asset.GetPath(), StringDecoder.DecodeString4(1467998783));
					category = PathHelper2.SubstringAfterLast(category, StringDecoder.ResolveString(1017064624));
					if (category != ((System.Windows.Controls.ListBoxItem)this.categoryList.SelectedItem).Tag.ToString())
					{
						continue;
					}
					// If any step here throws, the asset is recorded as failed and no list item is
					// added for it.
					try
					{
						item = new System.Windows.Controls.ListBoxItem();
						stackPanel = new System.Windows.Controls.StackPanel();
						stackPanel.Width = 120.0;
						stackPanel.Height = 100.0;
						image = new System.Windows.Controls.Image();
						image.Width = 100.0;
						image.Height = 70.0;
						image.Margin = new System.Windows.Thickness(0.0, 5.0, 0.0, 5.0);
						image.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
						uri = new System.Uri(asset.GetPath());
						bitmapImage = new System.Windows.Media.Imaging.BitmapImage();
						bitmapImage.BeginInit();
						bitmapImage.UriSource = uri;
						bitmapImage.EndInit();
						image.Source = bitmapImage;
						stackPanel.Children.Add(image);
						stackPanel.Children.Add(new System.Windows.Controls.TextBlock
						{
							Text = PathHelper2.GetFileName(asset.GetPath()),
							HorizontalAlignment = System.Windows.HorizontalAlignment.Center
						});
						item.Content = stackPanel;
						item.Tag = asset;
						this.imageList.Items.Add(item);
					}
					catch
					{
						list.Add(asset);
					}
				}
				// Failed assets are removed only after the loop, so the library isn't changed
				// while it is being enumerated.
				foreach (ImageAsset failed in list)
				{
					this.library.Remove(failed);
				}
			}
		}

		private void ImageList_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			ImageAsset asset;
			if (this.IsLoaded && this.imageList.SelectedItem != null)
			{
				asset = ((System.Windows.Controls.ListBoxItem)this.imageList.SelectedItem).Tag as ImageAsset;
				this.selectedIndex = this.library.IndexOf(asset);
				this.RaiseSelectionChanged(System.EventArgs.Empty);
			}
		}

		private void SelectCurrent()
		{
			if (!this.IsLoaded || this.library.Count == 0)
			{
				return;
			}
			ImageAsset asset = this.library[this.selectedIndex];
			string category = PathHelper2.SubstringBeforeLast(asset.GetPath(), StringDecoder.DecodeString3(1540053447));
			category = PathHelper2.SubstringAfterLast(category, StringDecoder.DecodeString6(224054039));
			int index = 0;
			// Setting SelectedIndex runs CategoryList_SelectionChanged, which rebuilds imageList,
			// so the next loop searches the new image items.
			foreach (System.Windows.Controls.ListBoxItem listBoxItem in this.categoryList.Items)
			{
				if (category == (string)listBoxItem.Tag)
				{
					this.categoryList.SelectedIndex = index;
					break;
				}
				index++;
			}
			index = 0;
			foreach (System.Windows.Controls.ListBoxItem listBoxItem2 in this.imageList.Items)
			{
				if ((listBoxItem2.Tag as ImageAsset) == asset)
				{
					this.imageList.SelectedIndex = index;
					break;
				}
				index++;
			}
		}

		private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
		{
			this.SelectCurrent();
		}
	}
}
