/*
 * Shows image assets grouped by a page key taken from each asset's source path. Picking a page
 * fills the thumbnail list with that page's images, and picking a thumbnail stores that asset's
 * position in files and raises FileChanged. Batch works the other way, selecting the page and
 * thumbnail for the asset at currentFile. All three paths share files and currentFile, and the
 * handlers do nothing until the window has loaded.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Geometry
{
	public partial class ThumbnailBrowserWindow : Window
	{
        private AssetFolder files;
        /// <summary>
        /// Position in files of the selected asset, shifted down when an earlier asset is removed.
        /// </summary>
        private int currentFile;
        
        public event EventHandler FileChanged;

        protected void RaiseSelectionChanged(EventArgs e)
        {
            // Copying to a local means a handler removed between the null check and the call
            // cannot cause a null dereference.
            EventHandler handler = FileChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        private void pageList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (IsLoaded && pageList.SelectedItem != null)
            {
                thumbnailList.Items.Clear();
                List<ImageAsset> broken = new List<ImageAsset>();
                foreach (ImageAsset asset in files)
                {
                    // The page key is the source text before one decoded marker and then after
                    // another, compared with the selected page item's Tag.
                    string page = StringExtensions2.TakeBeforeMatch(asset.Source(), StringDecoder.DecodeString4(978986904));
                    page = StringExtensions2.SkipPast(page, StringDecoder.DecodeString2(417595553));
                    if (page == ((ListBoxItem)pageList.SelectedItem).Tag.ToString())
                    {
                        // If building the URI or bitmap throws, the asset is queued as broken
                        // instead of being shown.
                        try
                        {
                            ListBoxItem item = new ListBoxItem();
                            StackPanel panel = new StackPanel();
                            panel.Width = 120;
                            panel.Height = 100;
                            Image image = new Image();
                            image.Width = 100;
                            image.Height = 70;
                            image.Margin = new Thickness(0, 5, 0, 5);
                            image.HorizontalAlignment = HorizontalAlignment.Center;
                            Uri source = new Uri(asset.Source());
                            BitmapImage bitmap = new BitmapImage();
                            bitmap.BeginInit();
                            bitmap.UriSource = source;
                            bitmap.EndInit();
                            image.Source = bitmap;
                            panel.Children.Add(image);
                            TextBlock label = new TextBlock();
                            label.Text = StringExtensions2.GetParent(asset.Source());
                            label.HorizontalAlignment = HorizontalAlignment.Center;
                            panel.Children.Add(label);
                            item.Content = panel;
                            item.Tag = asset;
                            thumbnailList.Items.Add(item);
                        }
                        catch
                        {
                            broken.Add(asset);
                        }
                    }
                }
                // Removal waits until the loop over files has ended, so the collection is not
                // changed while it is being enumerated.
                foreach (ImageAsset asset in broken)
                {
                    int index = files.IndexOf(asset);
                    // For example, with currentFile 5 and a broken asset at index 2, currentFile
                    // becomes 4 and still names the same asset.
                    if (index >= 0 && index < currentFile)
                    {
                        currentFile--;
                    }
                    files.Remove(asset);
                }
            }
        }

        private void TreeView_SelectedItemChanged_1(object sender, SelectionChangedEventArgs e)
        {
            if (IsLoaded && thumbnailList.SelectedItem != null)
            {
                // Tag holds the asset that was attached when the thumbnail item was built.
                currentFile = files.IndexOf(((ListBoxItem)thumbnailList.SelectedItem).Tag as ImageAsset);
                RaiseSelectionChanged(EventArgs.Empty);
            }
        }
        private void Batch()
        {
            if (IsLoaded)
            {
                ImageAsset asset = files[currentFile];
                // The same kind of page key is derived and matched against each page item's Tag.
                string page = StringExtensions2.TakeBeforeMatch(asset.Source(), StringDecoder.DecryptString4(1188681553));
                page = StringExtensions2.SkipPast(page, StringDecoder.ResolveCachedString(1265196882));
                int i = 0;
                foreach (ListBoxItem item in pageList.Items)
                {
                    if (page == (string)item.Tag)
                    {
                        // Setting SelectedIndex raises pageList_SelectionChanged, which rebuilds
                        // thumbnailList before the next loop searches it.
                        pageList.SelectedIndex = i;
                        break;
                    }
                    i++;
                }
                i = 0;
                foreach (ListBoxItem item in thumbnailList.Items)
                {
                    // Matches the item whose Tag is the current asset instance.
                    if (item.Tag as ImageAsset == asset)
                    {
                        thumbnailList.SelectedIndex = i;
                        break;
                    }
                    i++;
                }
            }
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            Batch();
        }

        private void clearButton_Click(object sender, RoutedEventArgs e)
        {
            // Opens the asset folder's path through the shell.
            System.Diagnostics.Process.Start(files.FolderPath());
        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            Close();
        }
	}
}
