/*
 * Shows a window for picking an image from an ImageLibrary, with images grouped by the name of the
 * folder two levels above each image file. The constructor fills ThumbnailList with one entry per
 * distinct group. Choosing a group fills DetailList with thumbnails, and choosing a thumbnail
 * stores its library index and raises StateChanged. Setting SelectedIndex goes the other way: once
 * the window is loaded, it selects the matching group and thumbnail. A property panel edits two
 * colors and a switch held in SettingsStore2; it is rebuilt on each language change and written
 * back by row position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace Geometry
{
    /// <summary>
    /// Interaction logic for MainWindow2.xaml
    /// </summary>
    public partial class MainWindow2 : Window
    {
        #region Fields
        ImageLibrary library;
        /// <summary>
        /// Group names already added to ThumbnailList, used by the constructor to skip duplicates.
        /// </summary>
        List<string> categories;
        #endregion

        #region Selected image
        /// <summary>
        /// Index into library of the chosen image. List_SelectionChanged writes this field
        /// directly, so a pick made in the list does not run SelectCurrent again.
        /// </summary>
        int selectedIndex;
        public int SelectedIndex
        {
            get { return selectedIndex; }
            set { selectedIndex = value; SelectCurrent(); }
        }

        /// <summary>
        /// Hides Window.StateChanged with a separate event that this class raises when an image is
        /// picked or a property-panel setting changes.
        /// </summary>
        public new event EventHandler StateChanged;
        protected new void OnStateChanged(EventArgs e)
        {
            if (StateChanged != null)
                StateChanged(this, e);
        }
        #endregion

        public MainWindow2(ImageLibrary images)
        {
            InitializeComponent();
            categories = new List<string>();

            library = images;

            foreach (ImageAsset img in images)
            {
                // The group is the name of the folder above the file's folder. For
                // C:\lib\Animals\set1\cat.png, the two GetDirectoryName calls give C:\lib\Animals,
                // and GetFileName then gives Animals.
                var dir = System.IO.Path.GetDirectoryName(img.GetPath());
                dir = System.IO.Path.GetDirectoryName(dir);
                dir = System.IO.Path.GetFileName(dir);
                if (!categories.Contains(dir))
                {
                    // Tag keeps the group name so that SelectCurrent and NameList_SelectionChanged
                    // can compare it with each image's group.
                    var item = new ListBoxItem();
                    {
                        var t = new Label();
                        t.Padding = new Thickness(2.5, 0, 2.5, 0);
                        t.Content = dir;
                        item.Content = t;
                        item.Tag = dir;
                    }
                    categories.Add(dir);
                    ThumbnailList.Items.Add(item);
                }
            }

            Localizer.Creator.AddLanguageChangedHandler(OnLanguageChanged);
            // Called once directly so the title, button texts and property rows are set before any
            // language change happens.
            OnLanguageChanged(Localizer.Creator, EventArgs.Empty);
        }

        void OnLanguageChanged(object sender, EventArgs e)
        {
            Title = Localizer.Creator.GetString("ImagePickerTitle");

            CloseButton.Content = Localizer.Creator.GetString("Close");
            OpenButton.Content = Localizer.Creator.GetString("OpenFolder");

            PropertyPanel.RebuildRows(-1);

            // Rows are added in a fixed order, and PropertyPanel_Scrolled maps positions 0, 1 and
            // 2 back to these same keys, so this order and that mapping must stay in step.
            PropertyPanel.AddDateItem(Localizer.Creator.GetString("FirstColor"), SettingsStore2.FieldAccessor.GetColor("nameSize", Colors.White), -1);

            PropertyPanel.AddDateItem(Localizer.Creator.GetString("SecondColor"), SettingsStore2.FieldAccessor.GetColor("nameWeight", Colors.Black), -1);

            PropertyPanel.AddNumberItem(Localizer.Creator.GetString("Switch"), SettingsStore2.FieldAccessor.GetBool("CbAntialias", false), -1);
        }

        private void BtCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        private void BtOK_Click(object sender, RoutedEventArgs e)
        {
            // Hands the library's directory path to Process.Start.
            System.Diagnostics.Process.Start(library.GetDirectory());
        }

        private void NameList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selection events that arrive before the window has loaded are ignored.
            if (IsLoaded == false)
            {
                return;
            }

            if (ThumbnailList.SelectedItem == null)
            {
                return;
            }

            // Rebuilds the thumbnail list from scratch for the chosen group, using the same
            // grandparent-folder rule as the constructor.
            DetailList.Items.Clear();

            List<ImageAsset> badList = new System.Collections.Generic.List<ImageAsset>();

            foreach (ImageAsset i in library)
            {
                var dir = System.IO.Path.GetDirectoryName(i.GetPath());
                dir = System.IO.Path.GetDirectoryName(dir);
                dir = System.IO.Path.GetFileName(dir);

                if (dir == ((ListBoxItem)ThumbnailList.SelectedItem).Tag.ToString())
                {
                    // If an image fails to load, it goes into badList instead of stopping the
                    // loop, and no thumbnail is added for it.
                    try
                    {
                        var item = new ListBoxItem();
                        var sp = new StackPanel();
                        sp.Width = 120;
                        sp.Height = 100;
                        {
                            var img = new Image();
                            img.Width = 100;
                            img.Height = 70;
                            img.Margin = new Thickness(0, 5, 0, 5);
                            img.HorizontalAlignment = HorizontalAlignment.Center;
                            {
                                var uri = new Uri(i.GetPath());
                                BitmapImage bitmap = new BitmapImage();
                                bitmap.BeginInit();
                                bitmap.UriSource = uri;
                                bitmap.EndInit();
                                img.Source = bitmap;
                            }

                            sp.Children.Add(img);
                        }


                        {
                            sp.Children.Add(new TextBlock { Text = System.IO.Path.GetFileNameWithoutExtension(i.GetPath()), HorizontalAlignment = HorizontalAlignment.Center });
                        }
                        item.Content = sp;
                        item.Tag = i;
                        DetailList.Items.Add(item);
                    }
                    catch
                    {
                        // bad file?
                        badList.Add(i);
                    }
                }
            }

            // Bad entries are removed only after the loop, so library is not changed while it is
            // being enumerated.
            foreach (var i in badList)
            {
                this.library.Remove(i);
            }

        }
        private void List_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (IsLoaded == false)
            {
                return;
            }

            if (DetailList.SelectedItem == null)
            {
                return;
            }

            var selected = ((ListBoxItem)DetailList.SelectedItem).Tag as ImageAsset;
            // Sets the field rather than the property, so SelectCurrent is not re-run for a
            // selection the user just made.
            selectedIndex = this.library.IndexOf(selected);

            OnStateChanged(EventArgs.Empty);
        }


        private void SelectCurrent()
        {
            if (IsLoaded == false)
            {
                return;
            }

            // Works out the group of the current image as the constructor does, then selects that
            // group's entry in ThumbnailList.
            ImageAsset fInfo = library[selectedIndex];
            string fName = System.IO.Path.GetDirectoryName(fInfo.GetPath());
            fName = System.IO.Path.GetDirectoryName(fName);
            fName = System.IO.Path.GetFileName(fName);

            for (int i = 0; i < ThumbnailList.Items.Count; ++i)
            {
                var item = (ListBoxItem)ThumbnailList.Items[i];
                if (((string)item.Tag) == fName)
                {
                    ThumbnailList.SelectedIndex = i;
                    break;
                }
            }

            // The thumbnail is found only if DetailList already holds that group's items, because
            // this loop only searches what is already in the list.
            for (int i = 0; i < DetailList.Items.Count; ++i)
            {
                var item = DetailList.Items[i] as ListBoxItem;
                if (item.Tag as ImageAsset == fInfo)
                {
                    DetailList.SelectedIndex = i;
                    break;
                }
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Applies any SelectedIndex set before loading, when SelectCurrent would have returned
            // early.
            SelectCurrent();
            PropertyPanel.RefreshAll();
        }

        private void PropertyPanel_Scrolled(object sender, EventArgs e)
        {
            var catInfo = sender as ValueEditorBase;
            // Position 0 is the first color, 1 the second color and 2 the switch. Any other
            // position writes nothing but still raises StateChanged.
            int btn = PropertyPanel.IndexOfItem(catInfo);
            if (btn == 0)
            {
                SettingsStore2.FieldAccessor.SetValue("nameSize", (System.Windows.Media.Color)catInfo.GetValue());
            }
            else if (btn == 1)
            {
                SettingsStore2.FieldAccessor.SetValue("nameWeight", (System.Windows.Media.Color)catInfo.GetValue());
            }
            else if (btn == 2)
            {
                SettingsStore2.FieldAccessor.SetValue("CbAntialias", (bool)catInfo.GetValue());
            }
            OnStateChanged(EventArgs.Empty);
        }
    }
}
