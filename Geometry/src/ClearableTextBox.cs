/*
 * Shows a value as read-only text, with a clear button in a second grid column that appears while
 * the text box or the button has focus. The constructor builds the grid and sizes its columns
 * through OnAttached, and AttachToBorder puts that grid inside the given border. UpdateDisplay
 * writes the formatted current value into the box. Clicking clear raises the context's
 * item-changed event with the current value as payload. Unless the handler marks it busy, a
 * different payload becomes the new current value, the old one moves to previousValue, and
 * value-changed is raised.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Geometry
{
	public class ClearableTextBox : ValueEditor
	{
		private string displayText;

		private TextBox textBox;

		/// <summary>
		/// Set on the first GotFocus so the whole text is selected only once per focus session, and
		/// cleared on LostFocus.
		/// </summary>
		private bool textFocused;

		private Button clearButton;

		/// <summary>
		/// Lets the text box's LostFocus keep the clear button visible while the button itself
		/// holds focus.
		/// </summary>
		private bool buttonFocused;

		private Grid layoutGrid;

		public ClearableTextBox(PageStrip strip)
			: base(strip)
		{
			textBox = new TextBox();
			textBox.Background = ColorBrushList.CreateBrush(525, 564);
			textBox.Padding = new Thickness(0.0);
			textBox.VerticalAlignment = VerticalAlignment.Center;
			textBox.GotFocus += this.OnTextBoxGotFocus;
			textBox.LostFocus += this.OnTextBoxLostFocus;
			textBox.BorderThickness = new Thickness(0.0);
			textBox.TextWrapping = TextWrapping.NoWrap;
			// Sets both the box and the editor's isReadOnly flag to true, so the value can't be
			// typed in.
			textBox.IsReadOnly = isReadOnly = true;
			// The text spans both columns, so it runs under the button, which is added later and
			// so draws on top.
			Grid.SetColumnSpan(textBox, 2);
			clearButton = new Button();
			Canvas icon = (Canvas)ToolpathSimulator.LookupResource(ScriptBlock.GetResources(strip, 718, 698), StringDecoder.DecodeString4(978986566), 373, 299);
			clearButton.Content = icon;
			clearButton.Click += this.OnClearClicked;
			clearButton.Visibility = Visibility.Hidden;
			clearButton.GotFocus += this.OnButtonGotFocus;
			clearButton.LostFocus += this.OnButtonLostFocus;
			// Half a row high; OnAttached gives column 1 this same width.
			clearButton.Width = strip.GetRowHeight() * 0.5;
			clearButton.IsTabStop = false;
			layoutGrid = new Grid();
			layoutGrid.Margin = new Thickness(2.0, 0.0, 0.0, 0.0);
			layoutGrid.Children.Add(textBox);
			layoutGrid.Children.Add(clearButton);
			layoutGrid.ColumnDefinitions.Add(new ColumnDefinition());
			layoutGrid.ColumnDefinitions.Add(new ColumnDefinition());
			Grid.SetColumn(textBox, 0);
			Grid.SetColumn(clearButton, 1);
			OnAttached();
		}

		public override void OnAttached()
		{
			textBox.HorizontalAlignment = HorizontalAlignment.Stretch;
			// The text column gets the content height less the button width and a 4-unit gap,
			// floored at 1; with height 30 and button 10 it is 16.
			layoutGrid.ColumnDefinitions[0].Width = new GridLength(Math.Max(1.0, context.GetContentHeight() - clearButton.Width - 4.0));
			layoutGrid.ColumnDefinitions[1].Width = new GridLength(clearButton.Width);
		}

		public override void AttachToBorder(Border border)
		{
			base.AttachToBorder(border);
			border.Child = layoutGrid;
		}

		private void OnButtonLostFocus(object sender, RoutedEventArgs e)
		{
			buttonFocused = false;
		}

		private void OnButtonGotFocus(object sender, RoutedEventArgs e)
		{
			buttonFocused = true;
			clearButton.Visibility = Visibility.Visible;
		}

		private void OnTextBoxLostFocus(object sender, RoutedEventArgs e)
		{
			textFocused = false;
			if (!buttonFocused)
			{
				// Hidden only if focus didn't go to the button.
				clearButton.Visibility = Visibility.Hidden;
			}
			// Dropping the selection and scrolling home leaves the start of the text in view once
			// focus leaves.
			textBox.SelectionStart = 0;
			textBox.SelectionLength = 0;
			textBox.ScrollToHome();
		}

		private void OnTextBoxGotFocus(object sender, RoutedEventArgs e)
		{
			// A repeated GotFocus while textFocused is still set leaves the user's selection
			// alone.
			if (!textFocused)
			{
				textFocused = true;
				textBox.SelectionStart = 0;
				textBox.SelectionLength = textBox.Text.Length;
			}
			clearButton.Visibility = Visibility.Visible;
		}

		protected override void UpdateDisplay()
		{
			// displayText and previousValue are kept equal to what the box shows.
			displayText = ChangeNotifyingCollection.ItemToString(currentValue, 214, 172);
			textBox.Text = displayText;
			previousValue = displayText;
		}

		public override void ApplyFontFamily(FontFamily fontFamily)
		{
			base.ApplyFontFamily(fontFamily);
			textBox.FontFamily = fontFamily;
			textBox.InvalidateVisual();
		}

		public override void FocusEditor()
		{
			textBox.Focus();
		}

		private void OnClearClicked(object sender, RoutedEventArgs e)
		{
			UploadEventArgs args = new UploadEventArgs
			{
				Payload = currentValue
			};
			context.RaiseItemChanged(args);
			// A busy handler cancels the clear, so the value is unchanged and focus stays where it
			// is.
			if (args.IsBusy)
			{
				return;
			}
			// An unchanged payload skips the value update and the change event.
			if (currentValue != args.Payload)
			{
				previousValue = currentValue;
				currentValue = args.Payload;
				OnValueChanged(EventArgs.Empty);
			}
			// Putting focus back on the text box keeps the clear button visible.
			textBox.Focus();
		}

		internal static int GetHours(ref TimeSpan span, int key1, int key2)
		{
			return span.Hours;
		}
	}
}
