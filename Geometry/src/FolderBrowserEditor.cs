/*
 * Builds an editor on EditorBase that pairs a single-line text box with a browse button, which
 * opens a Windows Forms folder dialog, in a two-column grid that AttachBorder places inside a
 * border. Text is committed on focus loss, on Return, or when a folder is picked; each commit
 * needs the Drill2.MatchesName check to pass, updates currentValue and editedValue, raises
 * RaiseValueChanged, and then records previousValue as the value Escape restores. Button
 * visibility is driven by the focus handlers and ApplyEnabled, and browseButtonFocused keeps a
 * focus move to the button from triggering a commit.
 */
namespace Geometry
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Media3D;

    public class FolderBrowserEditor : EditorBase
    {
        private string currentValue;
        private TextBox textBox;
        /// <summary>
        /// Set on the first GotFocus so that all the text is selected once, and cleared on
        /// LostFocus.
        /// </summary>
        private bool selectAllDone;
        private Button browseButton;
        /// <summary>
        /// While true, leaving the text box keeps the button visible and skips the commit.
        /// </summary>
        private bool browseButtonFocused;
        /// <summary>
        /// A new folder dialog replaces this field on every click.
        /// </summary>
        private System.Windows.Forms.FolderBrowserDialog folderDialog;
        private Grid layoutGrid;

        public FolderBrowserEditor(OutlinePanel panel) : base(panel)
        {
            this.textBox = new TextBox();
            LayoutHelper.SetControlBackground(this.textBox, Camera.PickAlertBrush(0x79, 0), 0x3d, 15);
            MarginHelper.SetMargin(this.textBox, new Thickness(0.0), 0x27b, 0x23c);
            ClickBinder2.ApplyBorderThickness(this.textBox, new Thickness(0.0), 0x181, 0x1c0);
            VoxelGrid.SetVerticalAlignment(this.textBox, VerticalAlignment.Center, 0x312, 0x336);
            ViewportControl.AddFocusHandler(this.textBox, new RoutedEventHandler(this.OnTextBoxGotFocus), 0x11b, 300);
            DepthComparer.ToggleFocusHandler(this.textBox, new RoutedEventHandler(this.OnTextBoxLostFocus), 0x17e, 0x11d);
            ViewItem.AddPreviewKeyUpHandler(this.textBox, new KeyEventHandler(this.OnTextBoxPreviewKeyUp), 0x1d9, 0x192);
            ScriptCommand.SetTextWrapping(this.textBox, TextWrapping.NoWrap, 0x375, 0x31f);
            // Spanning both columns lets the box fill the row, and the button, added after it,
            // draws on top in column 1.
            StrokeBuilder.SetGridColumnSpan(this.textBox, 2, 0x1ed, 0x1b8);
            this.browseButton = new Button();
            Canvas icon = (Canvas) ScriptCommand.GetResourceValue(BoundsMath.GetResources(panel, 0x12f, 0x169), StringDecoder.DecodeString4(877434163), 0x2ae, 0x2ad);
            PageSelectionWindow.SetContent(this.browseButton, icon, 0x2fc, 0x2d5);
            ClickBinder2.SubscribeClick(this.browseButton, new RoutedEventHandler(this.OnBrowseButtonClick), 0x1dd, 0x18a);
            // Stays hidden until a focus handler or ApplyEnabled shows it.
            ScriptItemsWindow.SetVisibility(this.browseButton, Visibility.Hidden, 0x31d, 0x30a);
            ViewportControl.AddFocusHandler(this.browseButton, new RoutedEventHandler(this.OnBrowseButtonGotFocus), 0x29a, 0x2ad);
            DepthComparer.ToggleFocusHandler(this.browseButton, new RoutedEventHandler(this.OnBrowseButtonLostFocus), 0x19e, 0x1fd);
            // Must be set before Initialize, which sizes both columns from this width.
            this.browseButton.Width = panel.GetRowHeight() * 0.5;
            this.layoutGrid = new Grid();
            this.layoutGrid.Margin = new Thickness(2.0, 0.0, 0.0, 0.0);
            this.layoutGrid.Children.Add(this.textBox);
            this.layoutGrid.Children.Add(this.browseButton);
            this.layoutGrid.ColumnDefinitions.Add(new ColumnDefinition());
            this.layoutGrid.ColumnDefinitions.Add(new ColumnDefinition());
            Grid.SetColumn(this.textBox, 0);
            Grid.SetColumn(this.browseButton, 1);
            // Called last because it depends on the button width and the two column definitions.
            this.Initialize();
        }

        public override void Initialize()
        {
            CylinderMeshBuilder.AlignElement(this.textBox, HorizontalAlignment.Stretch, 0x1df, 0x1a8);
            // Column 0 gets the viewContext second-column width minus the button width minus 4,
            // passed to GreaterOf with 1.0; for example, 150 and 8 give 138.
            GridColumnHelper.GetColumnAt(ViewerControl2.GetColumns(this.layoutGrid, 0x27a, 0x220), 0, 0x2a1, 750).Width = new GridLength(Interpolator.GreaterOf(1.0, (viewContext.GetSecondColumnWidth() - ModelView.GetWidth(this.browseButton, 0x34c, 0x34f)) - 4.0, 0x169, 0x167));
            // Column 1 matches the button width exactly.
            this.layoutGrid.ColumnDefinitions[1].Width = new GridLength(this.browseButton.Width);
        }

        public override void AttachBorder(Border border)
        {
            base.AttachBorder(border);
            // The base class runs first, and then the grid becomes the border's child.
            global::PririTra.Script.Text.SetChild(border, this.layoutGrid, 0x1cd, 0x1c6);
        }

        private void OnBrowseButtonLostFocus(object sender, RoutedEventArgs e)
        {
            this.browseButtonFocused = false;
        }

        private void OnBrowseButtonGotFocus(object sender, RoutedEventArgs e)
        {
            // Records that the button has focus and makes it visible.
            this.browseButtonFocused = true;
            ScriptItemsWindow.SetVisibility(this.browseButton, Visibility.Visible, 0x241, 0x256);
        }

        private void OnTextBoxLostFocus(object sender, RoutedEventArgs e)
        {
            // Reset so that the next focus selects all the text again.
            this.selectAllDone = false;
            if (!this.browseButtonFocused)
            {
                ScriptItemsWindow.SetVisibility(this.browseButton, Visibility.Hidden, 0x9f, 0x88);
                // Commits only when the check on editedValue and the box text passes, and raises
                // the event before previousValue changes.
                if (Drill2.MatchesName((string) editedValue, ImageMeasureWindow.GetText(this.textBox, 0x84, 0xeb), 0xb5, 0x92))
                {
                    this.currentValue = ImageMeasureWindow.GetText(this.textBox, 850, 0x33d);
                    editedValue = this.currentValue;
                    this.RaiseValueChanged(EventArgs.Empty);
                    previousValue = this.currentValue;
                }
            }
            // Always collapses the selection and scrolls home, so a long path shows its beginning.
            this.textBox.SelectionStart = 0;
            this.textBox.SelectionLength = 0;
            this.textBox.ScrollToHome();
        }

        private void OnTextBoxGotFocus(object sender, RoutedEventArgs e)
        {
            // Selects from 0 across the full text length once per focus cycle.
            if (!this.selectAllDone)
            {
                this.selectAllDone = true;
                Localizer.SetSelectionStart(this.textBox, 0, 0x183, 0x1a1);
                this.textBox.SelectionLength = RouteConnector2.GetTextLength(ImageMeasureWindow.GetText(this.textBox, 0xa8, 0xc7), 0x29a, 0x2d7);
            }
            // Uses the same rule as ApplyEnabled: the button is visible only when enabled is
            // false.
            if (!enabled)
            {
                this.browseButton.Visibility = Visibility.Visible;
            }
        }

        protected override void ApplyValue()
        {
            // Copies editedValue into the box and previousValue without raising the event; a
            // non-string value makes the cast throw.
            this.currentValue = (string) editedValue;
            GalleryWindow.SetText(this.textBox, this.currentValue, 0x25c, 0x220);
            previousValue = this.currentValue;
        }

        public override void SetFontFamily(FontFamily family)
        {
            base.SetFontFamily(family);
            RenderHost.ApplyFontFamily(this.textBox, family, 0x221, 0x23f);
            this.textBox.InvalidateVisual();
        }

        protected override void ApplyEnabled()
        {
            // When enabled is true the box becomes read-only and the button hidden; when it is
            // false the box is editable and the button shown.
            TextRenderer.SetReadOnly(this.textBox, enabled, 0x32c, 0x318);
            this.browseButton.Visibility = enabled ? Visibility.Hidden : Visibility.Visible;
        }

        private void OnTextBoxPreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Escape restores previousValue into the box, currentValue and editedValue, and raises
            // no event.
            if (ViewportNode.GetKey(e, 0x390, 0x39c) == Key.Escape)
            {
                string text = (string) previousValue;
                GalleryWindow.SetText(this.textBox, text, 0x191, 0x1ed);
                this.currentValue = text;
                editedValue = text;
            }
            // Return commits under the same check as focus loss.
            if (ViewportNode.GetKey(e, 0x27, 0x2b) == Key.Return && Drill2.MatchesName((string) editedValue, ImageMeasureWindow.GetText(this.textBox, 0x1af, 0x1c0), 0x25d, 0x27a))
            {
                this.currentValue = this.textBox.Text;
                editedValue = this.currentValue;
                this.RaiseValueChanged(EventArgs.Empty);
                previousValue = this.currentValue;
            }
        }

        private void OnBrowseButtonClick(object sender, RoutedEventArgs e)
        {
            this.folderDialog = new System.Windows.Forms.FolderBrowserDialog();
            // The dialog is configured twice: first with a string translated through Localizer,
            // then with the current text of the box.
            LayoutState.ConfigureFolderDialog(this.folderDialog, Localizer.ResourceLookup.GetTranslation(StringDecoder.ResolveString(1296867162)), 280, 0x12d);
            LayoutState.ConfigureFolderDialog(this.folderDialog, ImageMeasureWindow.GetText(this.textBox, 0x392, 0x3fd), 0x281, 0x2b7);
            // Only an OK result goes on; any other result leaves every value unchanged.
            if (DialogResultReader.ShowFolderDialog(this.folderDialog, 0x34e, 0x30e) == System.Windows.Forms.DialogResult.OK)
            {
                // The check reads the path through ScriptHost2.GetSelectedPath, while the commit
                // below reads SelectedPath directly.
                if (Drill2.MatchesName((string) editedValue, ScriptHost2.GetSelectedPath(this.folderDialog, 0x94, 0x90), 0x389, 0x3ae))
                {
                    // Like the typed commits, the picked folder becomes the Escape target after
                    // the event.
                    string path = this.folderDialog.SelectedPath;
                    this.textBox.Text = path;
                    this.currentValue = path;
                    editedValue = path;
                    this.RaiseValueChanged(EventArgs.Empty);
                    previousValue = this.currentValue;
                }
                // Focus goes back to the box after any OK result, even when the check rejected the
                // chosen folder.
                this.textBox.Focus();
            }
        }

        [System.Security.SecuritySafeCritical]
        static FolderBrowserEditor()
        {
            Bootstrap.EnsureInitialized();
        }

        /// <summary>
        /// Matrix3D is a struct, so it is passed by ref and the caller's matrix is translated in
        /// place, but only when the keys XOR to 0x1c.
        /// </summary>
        internal static void TranslateMatrix(ref Matrix3D matrix, Vector3D offset, int key1, int key2)
        {
            if ((key2 ^ key1) == 0x1c)
            {
                matrix.Translate(offset);
            }
        }

        /// <summary>
        /// Returns point.Y only when key1 XOR key2 equals 70, and 0.0 for any other pair; the point
        /// itself is not changed.
        /// </summary>
        internal static double GetYCoordinate(ref PdfSharp.Drawing.XPoint point, int key1, int key2)
        {
            if ((key2 ^ key1) == 70)
            {
                return point.Y;
            }
            return 0.0;
        }
    }
}
