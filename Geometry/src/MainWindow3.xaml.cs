/*
 * A WPF window that shows images in two linked lists: choosing a page fills the thumbnail list
 * with images from the shared collection whose page key matches that page's tag. Choosing a
 * thumbnail stores its index in the collection as selectedIndex and raises PageChanged. On Loaded
 * the window selects the page and thumbnail for the current index. Thumbnails that cannot be built
 * are dropped from the collection.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace Geometry
{
    /// <summary>
    /// Interaction logic for MainWindow3.xaml
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
    public class MainWindow3 : Window, global::System.Windows.Markup.IComponentConnector
    {
        /// <summary>
        /// Shared by all handlers; positions in this collection are what selectedIndex refers to.
        /// </summary>
        ImageCollection images;
        /// <summary>
        /// Index into images of the current image, written on thumbnail selection and read by
        /// SelectCurrentImage, so it must be in range whenever that runs.
        /// </summary>
        int selectedIndex;
        public event EventHandler PageChanged;
        internal ListBox pageSelector;
        internal ListBox thumbnailList;
        internal Button openButton;
        internal Button aboutButton;

        /// <summary>
        /// Raises PageChanged only when there is a subscriber; the null check avoids a
        /// NullReferenceException when there is none.
        /// </summary>
        protected void OnPageChanged(EventArgs e)
        {
            if (PageChanged != null) PageChanged(this, e);
        }

        /// <summary>
        /// Closes the window.
        /// </summary>
        private void AboutButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void OpenButton_Click(object sender, RoutedEventArgs e)
        {
            // Hands the collection's directory path to the shell to open.
            Process.Start(images.GetDirectoryPath());
        }

        private void PageSelector_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selection changes raised while the XAML is still loading are ignored; Window_Loaded
            // makes the first selection instead.
            if (!this.IsLoaded) return;
            if (pageSelector.SelectedItem == null) return;
            // The thumbnail list is rebuilt from scratch on every page change.
            thumbnailList.Items.Clear();
            // Failed resources are removed only after the loop, so the collection is not changed
            // while foreach is enumerating it.
            List<ImageResource> failed = new List<ImageResource>();

            foreach (ImageResource resource in images)
            {
                // The page key comes from the same two PathHelper calls as in SelectCurrentImage;
                // both must stay identical or images never match their page.
                string page = PathHelper.ExtractPart(resource.GetPath(), "\\?path=");
                page = PathHelper.TrimPart(page, "%0a%20off");
                if (page == ((ListBoxItem)pageSelector.SelectedItem).Tag.ToString())
                {
                    // Any exception while building this thumbnail, such as a malformed URI, marks
                    // the resource as failed instead of aborting the whole list.
                    try
                    {
                        ListBoxItem item;
                        item = new ListBoxItem();
                        StackPanel panel;
                        panel = new StackPanel();
                        // Fixed 120 by 100 cell that holds the 100 by 70 image above its caption.
                        panel.Width = 120d;
                        panel.Height = 100d;

                        Image image;
                        image = new Image();
                        image.Width = 100d;
                        image.Height = 70d;

                        image.Margin = new Thickness(0, 5, 0, 5);
                        image.HorizontalAlignment = HorizontalAlignment.Center;
                        Uri imageUri;
                        imageUri = new Uri(resource.GetPath());
                        BitmapImage bitmap;
                        bitmap = new BitmapImage();
                        bitmap.BeginInit();
                        bitmap.UriSource = imageUri;
                        bitmap.EndInit();
                        image.Source = bitmap;
                        panel.Children.Add(image);
                        TextBlock caption;
                        caption = new TextBlock();
                        caption.Text = PathHelper.GetDisplayName(resource.GetPath());
                        caption.HorizontalAlignment = HorizontalAlignment.Center;
                        panel.Children.Add(caption);
                        item.Content = panel;
                        // The resource is kept in Tag so that selection handlers can map the item
                        // back to the collection.
                        item.Tag = resource;
                        thumbnailList.Items.Add(item);
                    }
                    catch
                    {
                        failed.Add(resource);
                    }
                }
            }

            foreach (ImageResource resource in failed)
            {
                // Removing failed images shifts the indexes of later ones, so a stored
                // selectedIndex may then point at a different image.
                images.Remove(resource);
            }
        }

        private void ThumbnailList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.IsLoaded)
            {
                if (thumbnailList.SelectedItem != null)
                {
                    ImageResource resource = ((ListBoxItem)thumbnailList.SelectedItem).Tag as ImageResource;
                    // selectedIndex is set before the event so that subscribers read the new
                    // index.
                    selectedIndex = images.IndexOf(resource);
                    OnPageChanged(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Setting pageSelector.SelectedIndex raises PageSelector_SelectionChanged synchronously,
        /// which rebuilds the thumbnails before the second loop searches them; selecting the
        /// thumbnail then raises PageChanged through ThumbnailList_SelectionChanged.
        /// </summary>
        private void SelectCurrentImage()
        {
            if (this.IsLoaded && images.Count > 0)
            {
                ImageResource current = images[selectedIndex];
                string page = PathHelper.ExtractPart(current.GetPath(), "\\?path=");
                page = PathHelper.TrimPart(page, "%0a%20off");
                int index = 0;
                foreach (ListBoxItem pageItem in pageSelector.Items)
                {
                    if (page == (string)pageItem.Tag)
                    {
                        pageSelector.SelectedIndex = index;
                        break;
                    }
                    index++;
                }

                index = 0;
                foreach (ListBoxItem thumbnailItem in thumbnailList.Items)
                {
                    if (thumbnailItem.Tag as ImageResource == current)
                    {
                        thumbnailList.SelectedIndex = index;
                        break;
                    }
                    index++;
                }
            }
        }

        /// <summary>
        /// The first selection waits for Loaded because the selection handlers do nothing before
        /// IsLoaded is true.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            SelectCurrentImage();
        }

        bool _contentLoaded = false;
        /// <summary>
        /// The _contentLoaded flag turns any repeat call into a no-op, so the XAML is loaded only
        /// once.
        /// </summary>
        public void InitializeComponent()
        {
            if (_contentLoaded)
                return;
            _contentLoaded = true;
            Uri navigationUri = new Uri("/Ⴀ;;;Ⴀ;component/assets/app/cad/create%20new.xaml?path=fileopen://office:/initial.xaml", UriKind.Relative);
            Application.LoadComponent(this, navigationUri);
        }

        /// <summary>
        /// The XAML loader calls this once per connection id; each case stores the named element
        /// and attaches its handler, and id 1 is the window itself.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        void global::System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    ((MainWindow3)(target)).Loaded += new System.Windows.RoutedEventHandler(this.Window_Loaded);
                    return;
                case 2:
                    pageSelector = ((System.Windows.Controls.ListBox)(target));
                    pageSelector.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.PageSelector_SelectionChanged);
                    return;
                case 3:
                    thumbnailList = ((System.Windows.Controls.ListBox)(target));
                    thumbnailList.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.ThumbnailList_SelectionChanged);
                    return;
                case 4:
                    openButton = ((System.Windows.Controls.Button)(target));
                    openButton.Click += new System.Windows.RoutedEventHandler(this.OpenButton_Click);
                    return;
                case 5:
                    aboutButton = ((System.Windows.Controls.Button)(target));
                    aboutButton.Click += new System.Windows.RoutedEventHandler(this.AboutButton_Click);
                    return;
            }
            // Only ids that match no case reach this line, which marks the content as loaded.
            this._contentLoaded = true;
        }
    }
}
