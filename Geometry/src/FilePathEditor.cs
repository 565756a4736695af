/*
 * Edits a file path as a row value: a borderless text box fills the cell, and a browse button
 * drawn over its right end is shown while the editor is focused and writable. Pressing Enter,
 * leaving the text box or picking a file commits the text to currentValue. Each commit raises
 * OnValueChanged and only then records the path in previousValue. Escape restores previousValue
 * without raising the event. UpdateDisplay loads a value set from outside and makes it the new
 * baseline.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;

namespace Geometry
{
	public class FilePathEditor : ValueEditor
	{
		/// <summary>
		/// Holds the last committed or displayed path; every commit sets it together with
		/// currentValue, so the two stay equal.
		/// </summary>
		private string path;
		private TextBox textBox;

		/// <summary>
		/// Set on the first GotFocus of a visit, so the select-all runs once until LostFocus clears
		/// it again.
		/// </summary>
		private bool isTextFocused;

		private Button browseButton;
		/// <summary>
		/// While true, TextBox_LostFocus neither hides the button nor commits, so typed text stays
		/// pending.
		/// </summary>
		private bool isButtonFocused;

		private OpenFileDialog dialog;

		private Grid layoutGrid;

		public FilePathEditor(PageStrip owner) : base(owner)
		{
			textBox = new TextBox();
			textBox.Background = ColorBrushList.CreateBrush(981, 1004);
			textBox.BorderThickness = new Thickness(0);
			textBox.Padding = new Thickness(0);
			textBox.VerticalAlignment = VerticalAlignment.Center;
			textBox.GotFocus += TextBox_GotFocus;
			textBox.LostFocus += TextBox_LostFocus;
			textBox.PreviewKeyDown += TextBox_PreviewKeyDown;
			textBox.TextWrapping = TextWrapping.NoWrap;
			// Spanning both columns lets the text run under the button; the button is added to the
			// grid later, so it is painted above the text.
			Grid.SetColumnSpan(textBox, 2);

			browseButton = new Button();
			var icon = (Canvas)ToolpathSimulator.GetResourceItem(ScriptBlock.GetResources(owner, 77, 57), StringDecoder.DecodeString2(417595752), 687, 753);
			browseButton.Content = icon;
			browseButton.Click += BrowseButton_Click;
			browseButton.Visibility = Visibility.Hidden;
			browseButton.GotFocus += Button_GotFocus;
			browseButton.LostFocus += Button_LostFocus;
			browseButton.Width = owner.GetRowHeight() * 0.5;
			// Kept out of the tab order, so Tab leaves the editor instead of stopping on the
			// button.
			browseButton.IsTabStop = false;

			this.layoutGrid = new Grid();
			this.layoutGrid.Margin = new Thickness(2, 0, 0, 0);
			this.layoutGrid.Children.Add(textBox);
			this.layoutGrid.Children.Add(browseButton);
			this.layoutGrid.ColumnDefinitions.Add(new ColumnDefinition());
			this.layoutGrid.ColumnDefinitions.Add(new ColumnDefinition());

			Grid.SetColumn(textBox, 0);
			Grid.SetColumn(browseButton, 1);

			// Column sizing reads browseButton.Width, so it has to run after the button is set up.
			this.OnAttached();
		}
		public override void OnAttached()
		{
			textBox.HorizontalAlignment = HorizontalAlignment.Stretch;
			// The text column gets the content height minus the button width and a 4-unit gap,
			// floored at 1. With content height 60 and row height 24, the button is 12 wide and
			// the column is 60 - 12 - 4 = 44. A content height of 10 gives -6, which is clamped to
			// 1.
			this.layoutGrid.ColumnDefinitions[0].Width = new GridLength(Math.Max(1.0, context.GetContentHeight() - browseButton.Width - 4.0));
			this.layoutGrid.ColumnDefinitions[1].Width = new GridLength(browseButton.Width);
		}
        public override void AttachToBorder(Border border)
		{
			base.AttachToBorder(border);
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
			if(this.isButtonFocused == false)
			{
				this.browseButton.Visibility = Visibility.Hidden;

				// A blur without edits finds the text equal to currentValue and raises no event.
				if((string)base.currentValue != this.textBox.Text)
				{
					// OnValueChanged runs while previousValue still holds the old baseline; the
					// baseline moves only afterwards.
					this.currentValue = this.path = this.textBox.Text;
					this.OnValueChanged(EventArgs.Empty);
					previousValue = this.path;
				}
			}
			// Runs whether or not a commit happened, so a long path shows its beginning once
			// editing stops.
			this.textBox.SelectionStart = 0;
			this.textBox.SelectionLength = 0;
			this.textBox.ScrollToHome();
		}

		void TextBox_GotFocus(object sender, RoutedEventArgs e)
		{
			if (!this.isTextFocused)
			{
				this.isTextFocused = true;
				this.textBox.SelectionStart = 0;
				this.textBox.SelectionLength = this.textBox.Text.Length;
			}
			// Read-only editors never reveal the button on focus, matching UpdateEnabledState.
			if (isReadOnly == false)
			{
				this.browseButton.Visibility = Visibility.Visible;
			}
		}
		protected override void UpdateDisplay()
		{
			this.path = (string)base.currentValue;
			this.textBox.Text = this.path;
			// An outside update becomes the value Escape returns to.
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
            this.textBox.IsReadOnly = this.isReadOnly;
			// A writable editor shows the button here even without focus; the next text-box blur
			// hides it again.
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
				// Rolls the text, path and currentValue back to the last baseline without raising
				// OnValueChanged.
				this.currentValue = this.path = this.textBox.Text = (string)this.previousValue;
			}
			else if (e.Key == Key.Enter)
			{
				// Enter commits under the same rule as a blur. The key is not marked handled, so
				// the text box still receives it.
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
			// Each click creates a new dialog and passes the current text as the initial file
			// name.
			dialog = new OpenFileDialog();
            dialog.FileName = this.textBox.Text;
			Nullable<bool> result = dialog.ShowDialog();
			// A null result counts as false through GetValueOrDefault, leaving the value
			// unchanged.
			if (result.GetValueOrDefault() == true)
			{
				if ((string)base.currentValue != this.dialog.FileName)
				{
					// Like the typed commits, the new path is stored after raising the event
					// and becomes what Escape returns to.
					this.currentValue = this.path = this.textBox.Text = dialog.FileName;
					this.OnValueChanged(EventArgs.Empty);
					previousValue = this.path;
				}
				// After a confirmed choice, focus returns to the text box whether or not the path
				// changed.
				this.textBox.Focus();
			}
		}

		internal static SlimDX.Vector4 TransformVector(SlimDX.Vector3 vector, SlimDX.Matrix matrix, int key1, int key2)
		{
			// Returns the four-component result of transforming the vector by the matrix through
			// Vector3.Transform.
			return SlimDX.Vector3.Transform(vector, matrix);
		}
	}
}
