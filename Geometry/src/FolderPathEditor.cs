/*
 * Edits a folder path using the same layout, focus handling and commit rules as FilePathEditor,
 * but its browse button opens a Windows Forms folder browser. The text box carries the working
 * value. A commit happens on Enter, on a blur while the button is unfocused, or on a confirmed
 * folder choice. Each commit writes currentValue, raises OnValueChanged and then advances
 * previousValue. Escape silently rolls back to previousValue, and UpdateDisplay loads an outside
 * value as the new baseline.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;

namespace Geometry
{
	public class FolderPathEditor : ValueEditor
	{
		/// <summary>
		/// Mirrors currentValue after each commit, rollback or display update.
		/// </summary>
		private string path;
		private TextBox textBox;

		/// <summary>
		/// Guards the select-all so it happens once per focus visit rather than on each repeated
		/// GotFocus.
		/// </summary>
		private bool isTextFocused;

		private Button browseButton;
		/// <summary>
		/// While set, a text-box blur is treated as moving within the editor: no commit and no
		/// hiding of the button.
		/// </summary>
		private bool isButtonFocused;

		/// <summary>
		/// Recreated on every browse click; the field keeps only the most recent instance.
		/// </summary>
		private System.Windows.Forms.FolderBrowserDialog dialog;

		private Grid layoutGrid;

		public FolderPathEditor(PageStrip owner) : base(owner)
		{
			textBox = new TextBox();
			textBox.Background = ColorBrushList.CreateBrush(692, 653);
			textBox.BorderThickness = new Thickness(0);
			textBox.Padding = new Thickness(0);
			textBox.VerticalAlignment = VerticalAlignment.Center;
			textBox.GotFocus += TextBox_GotFocus;
			textBox.LostFocus += TextBox_LostFocus;
			textBox.PreviewKeyDown += TextBox_PreviewKeyDown;
			textBox.TextWrapping = TextWrapping.NoWrap;
			// Lets the text box extend beneath the button column; the later-added button is
			// painted above it.
			Grid.SetColumnSpan(textBox, 2);

			browseButton = new Button();
			var icon = (Canvas)ToolpathSimulator.GetResourceItem(ScriptBlock.GetResources(owner, 666, 750), StringDecoder.DecodeString2(417595752), 669, 707);
			browseButton.Content = icon;
			browseButton.Click += BrowseButton_Click;
			browseButton.Visibility = Visibility.Hidden;
			browseButton.GotFocus += Button_GotFocus;
			browseButton.LostFocus += Button_LostFocus;
			// The button is half the row height wide. OnAttached reads this width to size both
			// columns.
			browseButton.Width = owner.GetRowHeight() * 0.5;
			browseButton.IsTabStop = false;

			this.layoutGrid = new Grid();
			this.layoutGrid.Margin = new Thickness(2, 0, 0, 0);
			this.layoutGrid.Children.Add(textBox);
			this.layoutGrid.Children.Add(browseButton);
			this.layoutGrid.ColumnDefinitions.Add(new ColumnDefinition());
			this.layoutGrid.ColumnDefinitions.Add(new ColumnDefinition());

			Grid.SetColumn(textBox, 0);
			Grid.SetColumn(browseButton, 1);

			this.OnAttached();
		}
		public override void OnAttached()
		{
			textBox.HorizontalAlignment = HorizontalAlignment.Stretch;
			// Example: content height 40 and row height 20 give a button width of 10 and a text
			// column of 40 - 10 - 4 = 26. Any result below 1 is raised to 1.
			this.layoutGrid.ColumnDefinitions[0].Width = new GridLength(Math.Max(1.0, context.GetContentHeight() - browseButton.Width - 4.0));
			this.layoutGrid.ColumnDefinitions[1].Width = new GridLength(browseButton.Width);
		}
        public override void AttachToBorder(Border border)
		{
			base.AttachToBorder(border);
			// Replaces whatever child the border held with this editor's grid.
			border.Child = this.layoutGrid;
		}
		void Button_LostFocus(object sender, RoutedEventArgs e)
		{
			this.isButtonFocused = false;
		}

		void Button_GotFocus(object sender, RoutedEventArgs e)
		{
			this.isButtonFocused = true;
			this.browseButton.Visibility = Visibility.Visible;
		}

		void TextBox_LostFocus(object sender, RoutedEventArgs e)
		{
			this.isTextFocused = false;
			// When focus is on the browse button, the typed text stays uncommitted and the button
			// stays visible.
			if (this.isButtonFocused == false)
			{
				this.browseButton.Visibility = Visibility.Hidden;

				// Compares against currentValue, not previousValue, so unchanged text raises no
				// event.
				if ((string)base.currentValue != this.textBox.Text)
				{
					this.currentValue = this.path = this.textBox.Text;
					this.OnValueChanged(EventArgs.Empty);
					previousValue = this.path;
				}
			}
			// Resets the selection and scroll on every blur, even when the commit is skipped.
			this.textBox.SelectionStart = 0;
			this.textBox.SelectionLength = 0;
			this.textBox.ScrollToHome();
		}

		void TextBox_GotFocus(object sender, RoutedEventArgs e)
		{
			// A repeated GotFocus before LostFocus keeps the user's current selection instead of
			// selecting everything again.
			if (!this.isTextFocused)
			{
				this.isTextFocused = true;
				this.textBox.SelectionStart = 0;
				this.textBox.SelectionLength = this.textBox.Text.Length;
			}
			if (isReadOnly == false)
			{
				this.browseButton.Visibility = Visibility.Visible;
			}
		}
		protected override void UpdateDisplay()
		{
			this.path = (string)base.currentValue;
			this.textBox.Text = this.path;
			// Makes the loaded value the target of a later Escape.
			this.previousValue = this.path;
		}
		public override void ApplyFontFamily(FontFamily fontFamily)
		{
			base.ApplyFontFamily(fontFamily);
			textBox.FontFamily = fontFamily;
			textBox.InvalidateVisual();
		}
		protected override void UpdateEnabledState()
		{
			// Read-only blocks typing and hides the button. Clearing it shows the button at once,
			// regardless of focus.
			this.textBox.IsReadOnly = this.isReadOnly; 
			browseButton.Visibility = this.isReadOnly ? Visibility.Hidden : Visibility.Visible;
		}
		public override void FocusEditor()
		{
			textBox.Focus();
		}

		private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Escape)
			{
				// Reads back only previousValue and fires no change event, so listeners keep the
				// last committed value.
				this.currentValue = this.path = this.textBox.Text = (string)this.previousValue;
			}
			else if (e.Key == Key.Return)
			{
				// Uses the same test as a blur: a commit happens only if the text differs from
				// currentValue.
				if ((string)base.currentValue != this.textBox.Text)
				{
					this.currentValue = this.path = this.textBox.Text;
					this.OnValueChanged(EventArgs.Empty);
					previousValue = this.path;
				}
			}
		}

        private void BrowseButton_Click(object sender, RoutedEventArgs e)
        {
            dialog = new System.Windows.Forms.FolderBrowserDialog();
            // The dialog's prompt text is looked up through the document catalog on each click.
            dialog.Description = DocumentManager.Catalog.GetString(StringDecoder.DecodeString4(978986567));
            // Starts the browser at the folder currently typed in the text box.
            dialog.SelectedPath = this.textBox.Text;
            // Cancelling the dialog leaves the value and the focus as they were.
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                if ((string)base.currentValue != this.dialog.SelectedPath)
                {
                    // Like the typed commits, the new value is stored after raising the event
                    // and becomes what Escape returns to.
                    this.currentValue = this.path = this.textBox.Text = this.dialog.SelectedPath;
                    this.OnValueChanged(EventArgs.Empty);
                    previousValue = this.path;
                }
                // After a confirmed choice, changed or not, the caret goes back to the text box.
                this.textBox.Focus();
            }
        }
	}
}
