/*
 * Builds an editor on EditorBase that places a single-line text box and a browse button, which
 * opens a file dialog, in a two-column grid, and AttachBorder hands that grid to a border. Text is
 * committed in three ways: on focus loss, on Return, or on a dialog pick. Each commit passes the
 * Drill2.MatchesName check, sets currentValue and editedValue, raises RaiseValueChanged, and then
 * copies the value into previousValue, which Escape restores. The button starts hidden and becomes
 * visible through focus handlers and ApplyEnabled, while browseButtonFocused lets focus on the
 * button skip the hide-and-commit step.
 */
namespace Geometry
{
    using System;
    using System.Security;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Markup;

    public class FileBrowserEditor : EditorBase
    {
        /// <summary>
        /// Holds the text last committed, applied or restored by Escape, and is kept equal to
        /// editedValue on each of those paths.
        /// </summary>
        private string currentValue;
        private TextBox textBox;
        /// <summary>
        /// Makes the whole text get selected only once per focus cycle; OnTextBoxLostFocus clears
        /// it so the next focus selects everything again.
        /// </summary>
        private bool selectAllDone;
        private Button browseButton;
        /// <summary>
        /// While true, OnTextBoxLostFocus neither hides the button nor commits the text.
        /// </summary>
        private bool browseButtonFocused;
        /// <summary>
        /// A new dialog is created on every click and stays in this field after it closes.
        /// </summary>
        private Microsoft.Win32.OpenFileDialog fileDialog;
        private Grid layoutGrid;

        public FileBrowserEditor(OutlinePanel panel) : base(panel)
        {
            this.textBox = new TextBox();
            LayoutHelper.SetControlBackground(this.textBox, Camera.PickAlertBrush(0x3b1, 0x3c8), 0x3db, 0x3e9);
            MarginHelper.SetMargin(this.textBox, new Thickness(0.0), 0x3cf, 0x388);
            ClickBinder2.ApplyBorderThickness(this.textBox, new Thickness(0.0), 0x309, 0x348);
            VoxelGrid.SetVerticalAlignment(this.textBox, VerticalAlignment.Center, 0x317, 0x333);
            ViewportControl.AddFocusHandler(this.textBox, new RoutedEventHandler(this.OnTextBoxGotFocus), 190, 0x89);
            DepthComparer.ToggleFocusHandler(this.textBox, new RoutedEventHandler(this.OnTextBoxLostFocus), 0x1ef, 0x18c);
            ViewItem.AddPreviewKeyUpHandler(this.textBox, new KeyEventHandler(this.OnTextBoxPreviewKeyUp), 0x3a4, 0x3ef);
            ScriptCommand.SetTextWrapping(this.textBox, TextWrapping.NoWrap, 30, 0x74);
            // The text box spans both columns while the button sits in column 1, and because the
            // button is added to the grid later it draws over the right end of the box.
            StrokeBuilder.SetGridColumnSpan(this.textBox, 2, 0x33, 0x66);
            this.browseButton = new Button();
            Canvas icon = (Canvas) ScriptCommand.GetResourceValue(BoundsMath.GetResources(panel, 0x1d4, 0x192), StringDecoder.DecodeString4(877434163), 0x1df, 0x1dc);
            PageSelectionWindow.SetContent(this.browseButton, icon, 0x1be, 0x197);
            ClickBinder2.SubscribeClick(this.browseButton, new RoutedEventHandler(this.OnBrowseButtonClick), 0x15a, 0x10d);
            // Starts hidden; the focus handlers and ApplyEnabled make it visible later.
            ScriptItemsWindow.SetVisibility(this.browseButton, Visibility.Hidden, 0x51, 70);
            ViewportControl.AddFocusHandler(this.browseButton, new RoutedEventHandler(this.OnBrowseButtonGotFocus), 0x12a, 0x11d);
            DepthComparer.ToggleFocusHandler(this.browseButton, new RoutedEventHandler(this.OnBrowseButtonLostFocus), 0x17e, 0x11d);
            // Initialize reads this width for both columns, so it must be set before the call at
            // the end of the constructor.
            this.browseButton.Width = panel.GetRowHeight() * 0.5;
            this.layoutGrid = new Grid();
            this.layoutGrid.Margin = new Thickness(2.0, 0.0, 0.0, 0.0);
            this.layoutGrid.Children.Add(this.textBox);
            this.layoutGrid.Children.Add(this.browseButton);
            this.layoutGrid.ColumnDefinitions.Add(new ColumnDefinition());
            this.layoutGrid.ColumnDefinitions.Add(new ColumnDefinition());
            Grid.SetColumn(this.textBox, 0);
            Grid.SetColumn(this.browseButton, 1);
            // Runs last because it needs the button width and both column definitions created
            // above.
            this.Initialize();
        }

        public override void Initialize()
        {
            CylinderMeshBuilder.AlignElement(this.textBox, HorizontalAlignment.Stretch, 0xfe, 0x89);
            // Column 0 width is the viewContext second-column width minus the button width minus
            // 4, passed to GreaterOf together with 1.0. For example, a width of 200 and a 10-wide
            // button give 200 − 10 − 4 = 186.
            GridColumnHelper.GetColumnAt(ViewerControl2.GetColumns(this.layoutGrid, 0x31f, 0x345), 0, 0x29e, 0x2d1).Width = new GridLength(Interpolator.GreaterOf(1.0, (viewContext.GetSecondColumnWidth() - ModelView.GetWidth(this.browseButton, 0x2d2, 0x2d1)) - 4.0, 0x2fd, 0x2f3));
            // Column 1 is sized to exactly the button width, so the button fills its column.
            this.layoutGrid.ColumnDefinitions[1].Width = new GridLength(this.browseButton.Width);
        }

        public override void AttachBorder(Border border)
        {
            base.AttachBorder(border);
            // The base class handles the border first, and then the layout grid becomes the
            // border's child.
            global::PririTra.Script.Text.SetChild(border, this.layoutGrid, 0xd9, 0xd2);
        }

        private void OnBrowseButtonLostFocus(object sender, RoutedEventArgs e)
        {
            this.browseButtonFocused = false;
        }

        private void OnBrowseButtonGotFocus(object sender, RoutedEventArgs e)
        {
            // The flag records that the button has focus, and the button is made visible.
            this.browseButtonFocused = true;
            ScriptItemsWindow.SetVisibility(this.browseButton, Visibility.Visible, 0x2f0, 0x2e7);
        }

        private void OnTextBoxLostFocus(object sender, RoutedEventArgs e)
        {
            // Clearing this lets the next GotFocus select all the text again.
            this.selectAllDone = false;
            if (!this.browseButtonFocused)
            {
                ScriptItemsWindow.SetVisibility(this.browseButton, Visibility.Hidden, 120, 0x6f);
                // A commit happens only when the check on the stored value and the current text
                // passes; previousValue moves only after the event has been raised.
                if (Drill2.MatchesName((string) editedValue, ImageMeasureWindow.GetText(this.textBox, 0xc3, 0xac), 0x218, 0x23f))
                {
                    this.currentValue = ImageMeasureWindow.GetText(this.textBox, 0x27d, 530);
                    editedValue = this.currentValue;
                    this.RaiseValueChanged(EventArgs.Empty);
                    previousValue = this.currentValue;
                }
            }
            // The selection is cleared and the box scrolls home whether or not a commit happened,
            // so a long path shows its start when the box is not being edited.
            this.textBox.SelectionStart = 0;
            this.textBox.SelectionLength = 0;
            this.textBox.ScrollToHome();
        }

        private void OnTextBoxGotFocus(object sender, RoutedEventArgs e)
        {
            // Selects the full text from position 0 for its whole length, and does this only once
            // until LostFocus resets the flag.
            if (!this.selectAllDone)
            {
                this.selectAllDone = true;
                Localizer.SetSelectionStart(this.textBox, 0, 0x343, 0x361);
                this.textBox.SelectionLength = RouteConnector2.GetTextLength(ImageMeasureWindow.GetText(this.textBox, 0xcb, 0xa4), 210, 0x9f);
            }
            // Follows the same rule as ApplyEnabled: the button is shown only when enabled is
            // false.
            if (!enabled)
            {
                this.browseButton.Visibility = Visibility.Visible;
            }
        }

        protected override void ApplyValue()
        {
            // Loads editedValue into the box and makes it the Escape target without raising the
            // change event; a non-string editedValue makes the cast throw InvalidCastException.
            this.currentValue = (string) editedValue;
            GalleryWindow.SetText(this.textBox, this.currentValue, 0x1b2, 0x1ce);
            previousValue = this.currentValue;
        }

        public override void SetFontFamily(FontFamily family)
        {
            base.SetFontFamily(family);
            RenderHost.ApplyFontFamily(this.textBox, family, 0x44, 0x5a);
            this.textBox.InvalidateVisual();
        }

        protected override void ApplyEnabled()
        {
            // Both settings follow enabled: when it is true the box is read-only and the button
            // hidden, and when it is false the box is editable and the button visible.
            TextRenderer.SetReadOnly(this.textBox, enabled, 0x10, 0x24);
            this.browseButton.Visibility = enabled ? Visibility.Hidden : Visibility.Visible;
        }

        private void OnTextBoxPreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Escape copies previousValue back into the box, currentValue and editedValue, and
            // raises no event.
            if (ViewportNode.GetKey(e, 0x44, 0x48) == Key.Escape)
            {
                string text = (string) previousValue;
                GalleryWindow.SetText(this.textBox, text, 50, 0x4e);
                this.currentValue = text;
                editedValue = text;
            }
            // Return commits under the same check as focus loss; a key-up carries one key, so at
            // most one of these two branches runs.
            if (ViewportNode.GetKey(e, 0x170, 0x17c) == Key.Return && Drill2.MatchesName((string) editedValue, ImageMeasureWindow.GetText(this.textBox, 0x12d, 0x142), 0x120, 0x107))
            {
                this.currentValue = this.textBox.Text;
                editedValue = this.currentValue;
                this.RaiseValueChanged(EventArgs.Empty);
                previousValue = this.currentValue;
            }
        }

        private void OnBrowseButtonClick(object sender, RoutedEventArgs e)
        {
            // The dialog opens with the current text as its file name.
            this.fileDialog = new Microsoft.Win32.OpenFileDialog();
            SyntaxColorizer.SetFileName(this.fileDialog, ImageMeasureWindow.GetText(this.textBox, 0x32f, 0x340), 0x3c2, 0x3b8);
            bool? result = this.fileDialog.ShowDialog();
            // ShowDialog returns a nullable bool, and only true counts, so a cancel or a null
            // leaves every value unchanged.
            if (result == true)
            {
                if (Drill2.MatchesName((string) editedValue, Document3.GetDialogString(this.fileDialog, 0x33a, 0x360), 0x226, 0x201))
                {
                    // Like the typed commits, the picked file becomes the Escape target after
                    // the event.
                    string fileName = Document3.GetDialogString(this.fileDialog, 0x189, 0x1d3);
                    this.textBox.Text = fileName;
                    this.currentValue = fileName;
                    editedValue = fileName;
                    this.RaiseValueChanged(EventArgs.Empty);
                    previousValue = this.currentValue;
                }
                // After a confirmed dialog, focus goes back to the text box even when the check
                // rejected the chosen file.
                this.textBox.Focus();
            }
        }

        [SecuritySafeCritical]
        static FileBrowserEditor()
        {
            Bootstrap.EnsureInitialized();
        }

        /// <summary>
        /// Sets FilterIndex only when key1 XOR key2 equals 0x45, for example 0x40 and 0x05; any
        /// other pair leaves the dialog untouched.
        /// </summary>
        internal static void SetFilterIndex(Microsoft.Win32.FileDialog dialog, int index, int key1, int key2)
        {
            if ((key2 ^ key1) == 0x45)
            {
                dialog.FilterIndex = index;
            }
        }

        /// <summary>
        /// Returns IsFocused only for a key pair whose XOR is 0x55; any other pair returns false
        /// whatever the focus state is.
        /// </summary>
        internal static bool IsElementFocused(UIElement element, int key1, int key2)
        {
            if ((key2 ^ key1) == 0x55)
            {
                return element.IsFocused;
            }
            return false;
        }

        /// <summary>
        /// Assigns IsCloseable only when the keys XOR to 0x7a, and otherwise does nothing.
        /// </summary>
        internal static void SetIsCloseable(AvalonDock.ManagedContent content, bool closeable, int key1, int key2)
        {
            if ((key2 ^ key1) == 0x7a)
            {
                content.IsCloseable = closeable;
            }
        }

        /// <summary>
        /// Calls HighlightingLoader.Load only when the keys XOR to 0x19; otherwise it returns null
        /// without reading the definition or the resolver.
        /// </summary>
        internal static ICSharpCode.AvalonEdit.Highlighting.IHighlightingDefinition LoadHighlighting(ICSharpCode.AvalonEdit.Highlighting.Xshd.XshdSyntaxDefinition definition, ICSharpCode.AvalonEdit.Highlighting.IHighlightingDefinitionReferenceResolver resolver, int key1, int key2)
        {
            if ((key2 ^ key1) == 0x19)
            {
                return ICSharpCode.AvalonEdit.Highlighting.Xshd.HighlightingLoader.Load(definition, resolver);
            }
            return null;
        }
    }
}
