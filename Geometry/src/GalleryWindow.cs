/*
 * Shows an image collection grouped by a folder name cut out of each image path: the constructor
 * fills one row per distinct name, and choosing a row fills a second list with thumbnails of the
 * images under that name. Choosing a thumbnail stores that image's position in the collection in
 * selectedIndex and raises Refreshed. The SelectedIndex setter selects the matching rows in both
 * lists through UpdateSelection, which only acts once the window is loaded; OnLoaded runs it
 * again. Three setting editors are rebuilt on each language change, and their values are written
 * back in OnSettingChanged by position. The static helpers at the end apply one setter only when
 * key XOR check equals a fixed value.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;

namespace Geometry
{
    /// <summary>
    /// Interaction logic for GalleryWindow.xaml
    /// </summary>
    public partial class GalleryWindow : Window
    {
        /// <summary>
        /// Images shown by the window; images whose thumbnail cannot be built are removed from it.
        /// </summary>
        ImageCollection images;

        public GalleryWindow(ImageCollection images)
        {
            InitializeComponent();
            this.directories = new List<string>();  //Listed folder names
            this.images = images;
            foreach (ImageResource resource in images)
            {
                string name;
                // The folder name is the path cut before and after two decoded strings; an image
                // with an already listed name adds no row.
                name = PathHelper.TrimBefore(resource.GetPath(), StringDecoder.ResolveString2(2082973748));
                name = PathHelper.TrimAfter(name, StringDecoder.ResolveString(1296867060));
                if (!this.directories.Contains(name)) //Not already listed
                {
                    ListBoxItem lstItem = new System.Windows.Controls.ListBoxItem();
                    Label lbl1 = new Label();
                    PointXComparer.SetMargin(lbl1, new Thickness(2.5, 0, 2.5, 0), 26, 120);
                    PageSelectionWindow.SetContent(lbl1, name, 375, 350);
                    PageSelectionWindow.SetContent(lstItem, lbl1, 753, 728);
                    AssimpModel.ApplyElementMetadata(lstItem, name, 421, 508); //Folder name is read back from Tag
                    this.directories.Add(name);
                    HeightMapBuilder.AddItem(MainWindow.GetItems(this.itemsList, 151, 217), lstItem, 130, 187);
                }
            }
            // Registers for later language changes, then calls the handler once so title, buttons
            // and editors are filled at construction.
            Localizer.ResourceLookup.AddChangedHandler(OnLanguageChanged);
            OnLanguageChanged(Localizer.ResourceLookup, EventArgs.Empty);
        }

        /// <summary>
        /// Runs Bootstrap.Initialize once, before the type is first used.
        /// </summary>
        [System.Security.SecuritySafeCritical]
        static GalleryWindow()
        {
            Bootstrap.Initialize();
        }

        private void OnLanguageChanged(object sender, EventArgs e)
        {
            Title = Localizer.ResourceLookup.Translate(StringDecoder.ResolveString2(2082973902));
            PageSelectionWindow.SetContent(this.closeButton, Localizer.ResourceLookup.Translate(StringDecoder.Decode(1825513628)), 165, 140);
            PageSelectionWindow.SetContent(this.openButton, Localizer.ResourceLookup.Translate(StringDecoder.ResolveString(1296867299)), 855, 894);
            // The editors are cleared and re-added here, so their order sets the indexes 0, 1 and
            // 2 that OnSettingChanged tests; the third editor is read here and written there under
            // the same DecodeString2(673209423) key.
            this.viewController.RemoveFrom(-1);
            this.viewController.AddNumberProperty(Localizer.ResourceLookup.Translate(StringDecoder.ResolveString2(2082973901)), FontFactory.Api.GetColor(StringDecoder.DecodeString4(877433955), TerrainRenderer.PickNamedColor(779, 856)), -1);
            this.viewController.AddNumberProperty(Localizer.ResourceLookup.Translate(StringDecoder.ResolveString(1296867298)), FontFactory.Api.GetColor(StringDecoder.DecodeString3(1419167406), ColorConverter.PickColor(1007, 908)), -1);
            this.viewController.AddTextProperty(Localizer.ResourceLookup.Translate(StringDecoder.DecodeString(1266591292)), FontFactory.Api.GetBool(StringDecoder.DecodeString2(673209423), false), -1);
        }

        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            SplineCurve2.CloseWindow(this, 430, 490);
        }

        private void OnOpenClick(object sender, RoutedEventArgs e)
        {
            ReportClient.StartProcess(this.images.GetDirectoryPath(), 865, 782);
        }

        private void OnItemsListSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Returns without work until the window is loaded and a folder row is selected.
            if (!SerialConnection.IsElementLoaded(this, 965, 910))
                return;
            if (GeometryBuffer2.GetSelectedItem(this.itemsList, 631, 600) == null)
                return;

            // The thumbnail list is emptied first, so it holds only images of the currently chosen
            // folder.
            ItemSection.ClearItems(MainWindow.GetItems(this.selectionList, 253, 179), 747, 762);
            List<ImageResource> failed = new List<ImageResource>();
            foreach (ImageResource resource in this.images)
            {
                string name = PathHelper.TrimBefore(resource.GetPath(), StringDecoder.DecryptString(65597224));
                name = PathHelper.TrimAfter(name, StringDecoder.ResolveString2(2082973748));
                string selectedName = ValueConverter.ToText(CastHelper.GetTag((ListBoxItem)GeometryBuffer2.GetSelectedItem(this.itemsList, 1003, 964), 1016, 980), 284, 320);
                // An image is skipped unless its trimmed name equals the text of the selected
                // folder row's Tag.
                if (!MeshBuilder.StringEquals(name, selectedName, 738, 713))
                    continue;
                // Any exception while building this item, such as the one the Uri constructor
                // throws for a path that is not a valid absolute URI, sends the resource to the
                // failed list instead of stopping the loop.
                try
                {
                    ListBoxItem item = new ListBoxItem();
                    StackPanel panel = new StackPanel();
                    BorderHelper.SetWidth(panel, 120d, 641, 725);
                    ScriptEditorWindow.SetHeight(panel, 100d, 106, 32);
                    Image thumbnail = new Image();
                    BorderHelper.SetWidth(thumbnail, 100d, 1020, 936);
                    ScriptEditorWindow.SetHeight(thumbnail, 70d, 616, 546);
                    PointXComparer.SetMargin(thumbnail, new Thickness(0d, 5d, 0d, 5d), 504, 410);
                    CylinderMeshBuilder.AlignElement(thumbnail, HorizontalAlignment.Center, 1006, 921);
                    Uri uri = new Uri(resource.GetPath());
                    BitmapImage bitmap = new BitmapImage();
                    EditorTextAccess.BeginImageInit(bitmap, 452, 505);
                    ImageHelper.SetImageUri(bitmap, uri, 369, 340);
                    BooleanEditor.FinishImageInit(bitmap, 33, 0);
                    GridRenderer.SetImageSource(thumbnail, bitmap, 832, 808);
                    ValueConverter2.AddChild(CameraList.GetChildren(panel, 917, 935), thumbnail, 724, 764);
                    TextBlock caption = new TextBlock();
                    caption.Text = PathHelper.GetFileTitle(resource.GetPath());
                    caption.HorizontalAlignment = HorizontalAlignment.Center;
                    CameraList.GetChildren(panel, 830, 780).Add(caption);
                    item.Content = panel;
                    // The resource kept in Tag is how a chosen thumbnail is mapped back to its
                    // position in images.
                    item.Tag = resource;
                    this.selectionList.Items.Add(item);
                }
                catch
                {
                    failed.Add(resource);
                }
            }
            // Removal waits until the loop ends, because the loop above is still enumerating
            // this.images.
            foreach (ImageResource resource in failed)
            {
                this.images.Remove(resource);
            }
        }

        private void OnSelectionListSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!SerialConnection.IsElementLoaded(this, 728, 659))
                return;
            if (GeometryBuffer2.GetSelectedItem(this.selectionList, 908, 931) == null)
                return;
            ImageResource resource = CastHelper.GetTag((ListBoxItem)GeometryBuffer2.GetSelectedItem(this.selectionList, 664, 695), 665, 693) as ImageResource;
            // The field is set directly, not through SelectedIndex, so UpdateSelection does not
            // run while the user is choosing.
            this.selectedIndex = this.images.IndexOf(resource);
            OnRefreshed(EventArgs.Empty);
        }

        private void UpdateSelection()
        {
            if (!SerialConnection.IsElementLoaded(this, 523, 576))
                return;
            // Guards against a negative index, such as an unset position, and against one left
            // past the end after failed images were removed.
            if (this.selectedIndex < 0 || this.selectedIndex >= this.images.Count)
                return;

            ImageResource current = this.images[this.selectedIndex];
            string name = PathHelper.TrimBefore(current.GetPath(), StringDecoder.DecodeString(1266591435));
            name = PathHelper.TrimAfter(name, StringDecoder.Decode(1825513536));

            // Finds the folder row whose Tag equals the current image's folder name; if none
            // matches, the folder list's selection is left as it was.
            int index = 0;
            foreach (ListBoxItem item in MainWindow.GetItems(this.itemsList, 711, 649))
            {
                if (MeshBuilder.StringEquals(name, (string)CastHelper.GetTag(item, 834, 878), 507, 464))
                {
                    EntityEventArgs.SetSelectedIndex(this.itemsList, index, 223, 205);
                    break;
                }
                index++;
            }

            // The thumbnail row is matched by the ImageResource stored in its Tag, not by file
            // name.
            index = 0;
            foreach (ListBoxItem item in MainWindow.GetItems(this.selectionList, 847, 769))
            {
                if (CastHelper.GetTag(item, 418, 398) as ImageResource == current)
                {
                    this.selectionList.SelectedIndex = index;
                    break;
                }
                index++;
            }
        }

        /// <summary>
        /// Selection set before loading was skipped by UpdateSelection, so it is applied here.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            UpdateSelection();
            this.viewController.RefreshLayout();
        }

        private void OnSettingChanged(object sender, EventArgs e)
        {
            EditorBase editor = sender as EditorBase;
            int index = this.viewController.IndexOfItem(editor);
            // Editor positions map to settings in the order the language handler added them; any
            // other position writes nothing but still raises Refreshed.
            if (index == 0)
                FontFactory.Api.Set(StringDecoder.DecodeString2(673209422), (Color)editor.GetValue());
            if (index == 1)
                FontFactory.Api.Set(StringDecoder.DecodeString(1266591291), (Color)editor.GetValue());
            if (index == 2)
                FontFactory.Api.Set(StringDecoder.DecodeString2(673209423), (bool)editor.GetValue());
            OnRefreshed(EventArgs.Empty);
        }

        /// <summary>
        /// Starts at 0, the first image, until it is set.
        /// </summary>
        int selectedIndex;

        public int SelectedIndex
        {
            get
            {
                return selectedIndex;
            }
            set
            {
                // Stores the value before UpdateSelection runs, which reads it and does nothing
                // before the window is loaded.
                selectedIndex = value;
                UpdateSelection();
            }
        }

        /// <summary>
        /// Raised after the user changed the selected image or a display setting.
        /// </summary>
        public event EventHandler Refreshed;

        /// <summary>
        /// Does nothing when Refreshed has no subscribers.
        /// </summary>
        protected void OnRefreshed(EventArgs e)
        {
            Refreshed?.Invoke(this, e);
        }

        /// <summary>
        /// Filled only in the constructor, where its Contains check keeps each folder name to a
        /// single row.
        /// </summary>
        List<string> directories; //Listed folder names

        /// <summary>
        /// Sets the text only when check XOR key is 124; for example key 100 and check 24 give 124,
        /// and any other pair leaves the text box unchanged.
        /// </summary>
        internal static void SetText(TextBox textBox, string text, int key, int check)
        {
            switch (check ^ key)
            {
                case 124:
                    textBox.Text = text;
                    break;
            }
        }

        /// <summary>
        /// Attaches the handler only when check XOR key is 1, for example key 6 and check 7;
        /// otherwise nothing is attached.
        /// </summary>
        internal static void AddUncheckedHandler(ToggleButton button, RoutedEventHandler handler, int key, int check)
        {
            switch (check ^ key)
            {
                case 1:
                    button.Unchecked += handler;
                    return;
            }
        }

        /// <summary>
        /// The matrix is passed by ref because Matrix3D is a struct, so the caller's copy changes;
        /// XOR values 43, 44 and 45 pick M11, M14 and M21, for example key 40 and check 3 give 43
        /// and set M11.
        /// </summary>
        internal static void SetMatrixElement(ref Matrix3D matrix, double value, int key, int check)
        {
            switch (check ^ key)
            {
                case 43:
                    matrix.M11 = value;
                    break;
                case 44:
                    matrix.M14 = value;
                    break;
                case 45:
                    matrix.M21 = value;
                    break;
            }
        }

        /// <summary>
        /// The baud rate is set only when check XOR key is 107, for example key 100 and check 15;
        /// other pairs leave the port unchanged.
        /// </summary>
        internal static void SetBaudRate(SerialPort port, int baudRate, int key, int check)
        {
            switch (check ^ key)
            {
                case 107:
                    port.BaudRate = baudRate;
                    break;
            }
        }
    }
}
