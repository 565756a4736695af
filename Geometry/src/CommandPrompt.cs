using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Geometry
{
	/// <summary>
	/// Editor for a text value, shown as an inline text box with a button that opens a larger modal
	/// popup editor. Edits are committed into propertyTagValue and announced through
	/// OnValueChanged, while oldValue holds the last committed text for Escape to restore.
	/// </summary>
	public class CommandPrompt : ValueEditorBase
	{
		/// <summary>
		/// Text last loaded or committed; it is kept in step with propertyTagValue whenever a
		/// commit happens.
		/// </summary>
		private string currentText;
		private System.Windows.Controls.TextBox inputBox;
		/// <summary>
		/// Records whether the inline box already has focus, so select-all runs only when focus
		/// first arrives.
		/// </summary>
		private bool inputHasFocus;

		private System.Windows.Controls.Button expandButton;

		/// <summary>
		/// Set while the expand button has focus, so focus moving from the text box to this button
		/// neither hides the button nor commits the text.
		/// </summary>
		private bool expandButtonHasFocus;
		private System.Windows.Controls.TextBox popupInput;
		/// <summary>
		/// True between a Ctrl key-down and its key-up in the popup input; it decides whether
		/// Return commits or inserts text.
		/// </summary>
		private bool submitModifierDown;

		private System.Windows.Window popupWindow;
		private System.Windows.FrameworkElement popupContent;
		private System.Windows.Controls.Button closeButton;
		private System.Windows.Controls.Button pinButton;

		private System.Windows.Controls.Grid layoutGrid;

		public CommandPrompt(TrackView view) : base(view)
		{
			this.inputBox = new System.Windows.Controls.TextBox();
			this.inputBox.VerticalContentAlignment = VerticalAlignment.Center;
			this.inputBox.GotFocus += OnInputGotFocus;
			this.inputBox.LostFocus += OnInputLostFocus;
			this.inputBox.PreviewKeyUp += OnInputPreviewKeyUp;
			this.inputBox.TextWrapping = System.Windows.TextWrapping.NoWrap;
			this.inputBox.Background = Brushes.Transparent;
			this.inputBox.BorderThickness = new Thickness(0);
			this.inputBox.Padding = new Thickness(0);
			Grid.SetColumn(this.inputBox, 2);

			this.expandButton = new Button();
			// The button face is a clone of a canvas resource from the view, so each prompt gets
			// its own visual element.
			System.Windows.Controls.Canvas _canvas = (System.Windows.Controls.Canvas)CanvasHelper.Clone((System.Windows.Controls.Canvas)view.Resources[StringDecoder.ResolveString(1017064705)]);
			this.expandButton.Content = _canvas;
			this.expandButton.Click += OnExpandButtonClick;
			this.expandButton.Visibility = Visibility.Hidden;
			this.expandButton.GotFocus += OnExpandButtonGotFocus;
			this.expandButton.LostFocus += OnExpandButtonLostFocus;
			// The button is half a row high in width; Reset derives both grid column widths from
			// this value.
			this.expandButton.Width = view.RowHeight * 0.5;

			this.layoutGrid = new Grid();
			this.layoutGrid.Margin = new Thickness(2, 0, 0, 0);
			this.layoutGrid.Children.Add(this.inputBox);
			this.layoutGrid.Children.Add(this.expandButton);

			this.layoutGrid.ColumnDefinitions.Add(new ColumnDefinition());
			this.layoutGrid.ColumnDefinitions.Add(new ColumnDefinition());

			// This assignment overrides the earlier column setting and places the text box in the
			// first of the two columns.
			Grid.SetColumn(this.inputBox, 0);
			Grid.SetColumn(this.expandButton, 1);

			// Reset must run after the button width is set, because the column widths are computed
			// from it.
			this.Reset();
		}
		public override void Reset()
		{
			this.inputBox.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
			// Column 0 gets the track width minus the button and a 4-pixel allowance, and never
			// less than 1. For example, TrackWidth 100 with a 10-wide button gives 86, while
			// TrackWidth 10 gives -4 and is clamped to 1.
			this.layoutGrid.ColumnDefinitions[0].Width = new GridLength(Math.Max(1, page.TrackWidth - this.expandButton.Width - 4));
			this.layoutGrid.ColumnDefinitions[1].Width = new GridLength(this.expandButton.Width);
		}
		public override void SetContainer(System.Windows.Controls.Border border)
		{
			base.SetContainer(border);
			// The layout grid replaces whatever the container border held before.
			border.Child = this.layoutGrid;
		}
		// initialise the popup editor window
		private void CreatePopupWindow()
		{
			// retrieve the content from the resources
			this.popupContent = (FrameworkElement)CanvasHelper.Clone((FrameworkElement)page.Resources["ႣႷႠ_tooltip"]);

			// create a new window
			this.popupWindow = new Window();
			this.popupWindow.Topmost = true;
			this.popupWindow.WindowStartupLocation = WindowStartupLocation.Manual;
			this.popupWindow.ShowInTaskbar = false;

			// set window properties
			this.popupWindow.WindowStyle = WindowStyle.None;
			// When the main window name contains that marker, the popup keeps a tool-window style
			// with a caption.
			if(AppSettings.GetMainWindow().Name.Contains("MaximizedChild"))
				this.popupWindow.WindowStyle = WindowStyle.ToolWindow;
			this.popupWindow.PreviewKeyDown += OnPopupWindowPreviewKeyDown;
			this.popupWindow.Content = this.popupContent;

			// The cloned content must contain the input box and both buttons under these names,
			// since handlers are attached to each one straight away.
			this.popupInput = (TextBox)CanvasHelper.FindChild(this.popupWindow, "ႣႷႠ_ui_inputedit");
			this.popupInput.PreviewKeyDown += OnPopupInputPreviewKeyDown;
			this.popupInput.PreviewKeyUp += OnPopupInputPreviewKeyUp;
			this.closeButton = (System.Windows.Controls.Button)CanvasHelper.FindChild(this.popupWindow, "ႣႷႠ_ui_tooltip_close");
			this.pinButton = (System.Windows.Controls.Button)CanvasHelper.FindChild(this.popupWindow, "ႣႷႠ_ui_tooltip_pin");
			this.closeButton.Click += OnCloseButtonClick;
			this.pinButton.Click += OnPinButtonClick;
			// The translated caption replaces the template's caption only when translation returns
			// something other than the compared literal; the pin caption below works the same way.
			string _close = Localizer.Creator.Translate("ﾔ楂ﾔ楂ﾂ疾鐹ｴｵ箱篖ﾎ桼ﾊ籛ｮ瘿ﾍ椃ﾜ歾");
			if(_close != "سbuttonsس.関じる")
				this.closeButton.Content = _close;
			string _pin = Localizer.Creator.Translate("愂愂愂躥跘쮱鞹섧뫰葳뺽溚鴂곯斄栿댂ﾞ甲絪ﾲꇱﾶ頑벰");
			if(_pin != "سbuttonsس.ピンどめ")
				this.pinButton.Content = _pin;
		}
		// Ctrl+Space toggles the caption of the popup window
		private void OnPopupWindowPreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
		{
			if(e.Key != Key.Space)
				return;
			if((Keyboard.Modifiers & ModifierKeys.Control) != ModifierKeys.Control)
				return;

			if(this.popupWindow.WindowStyle == WindowStyle.None)
			{
				this.popupWindow.WindowStyle = WindowStyle.ToolWindow;
				this.Height += 20;
			}
			else if(!AppSettings.GetMainWindow().Name.Contains(StringDecoder.Decrypt(957506255)))
			{
				this.popupWindow.WindowStyle = WindowStyle.None;
				this.Height -= 20;
			}
			e.Handled = true;
		}
		private void ClosePopupWindow()
		{
			// Handlers are detached before closing because every expand click builds a new popup
			// window with new content.
			this.closeButton.Click -= OnCloseButtonClick;
			this.pinButton.Click -= OnPinButtonClick;
			this.popupInput.PreviewKeyDown -= OnPopupInputPreviewKeyDown;
			this.popupInput.PreviewKeyUp -= OnPopupInputPreviewKeyUp;
			// Clearing the flag keeps a Ctrl press left over from the closed popup from turning
			// the next popup's first Return into a commit.
			this.submitModifierDown = false;
			this.popupWindow.Content = null;
			this.popupWindow.Close();
		}
		private void OnExpandButtonLostFocus(object sender, RoutedEventArgs e)
		{
			this.expandButtonHasFocus = false;
		}
		private void OnExpandButtonGotFocus(object sender, RoutedEventArgs e)
		{
			this.expandButtonHasFocus = true; 
			this.expandButton.Visibility = Visibility.Visible;
		}
		private void OnInputLostFocus(object sender, RoutedEventArgs e)
		{
			this.inputHasFocus = false;

			// If focus went to the expand button, the commit is put off so the popup can open with
			// the uncommitted text.
			if(this.expandButtonHasFocus == false)
			{
				this.expandButton.Visibility = Visibility.Hidden;
				// The value is committed only when the text differs from the stored value, so
				// leaving an unchanged field raises no change event.
				if((string)propertyTagValue != this.inputBox.Text)
				{					
					this.currentText = this.inputBox.Text;
					propertyTagValue = this.currentText;
					this.OnValueChanged(EventArgs.Empty);
					
					oldValue = this.currentText;
				}
			}
			
			// Clearing the selection and scrolling home leaves the unfocused box showing the start
			// of its text.
			this.inputBox.SelectionStart = 0;
			this.inputBox.SelectionLength = 0;
			this.inputBox.ScrollToHome();
		}
		private void OnInputGotFocus(object sender, System.Windows.RoutedEventArgs e)
		{
			if(this.inputHasFocus == false) 
			{
				this.inputHasFocus = true;
				this.inputBox.SelectionStart = 0; 
				this.inputBox.SelectionLength = this.inputBox.Text.Length;
			}
			
			// The expand button appears only for unlocked editors.
			if(isLocked == false) 
				this.expandButton.Visibility = Visibility.Visible;
		}
		protected override void RefreshDisplay()
		{
			// Loading from propertyTagValue also resets oldValue, which makes the loaded text the
			// restore point for Escape.
			this.currentText = (string)propertyTagValue;
			this.inputBox.Text = this.currentText;
			oldValue = this.currentText;
		}
		public override void ApplyFontFamily(System.Windows.Media.FontFamily fontFamily)
		{
			base.ApplyFontFamily(fontFamily);
			this.inputBox.FontFamily = fontFamily;
			this.inputBox.InvalidateVisual();
		}	
		protected override void UpdateEnabledState()
		{
			this.inputBox.IsReadOnly = isLocked;
			this.expandButton.Visibility = (isLocked == true)? Visibility.Hidden : Visibility.Visible;
		}
		private void OnInputPreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
		{
			if(e.Key == Key.Escape)
			{
				// Escape puts the last committed text back into both the box and the stored value
				// without raising the change event.
				this.currentText = this.inputBox.Text = (string)oldValue;
				propertyTagValue = this.currentText;
				return;
			}			
			
			if(e.Key != Key.Return)
				return;
						
			if((string)propertyTagValue != this.inputBox.Text)
			{
				this.currentText = this.inputBox.Text;
				propertyTagValue = this.currentText;
				this.OnValueChanged(EventArgs.Empty);
				oldValue = this.currentText;
			}
		}
		private void OnExpandButtonClick(object sender, RoutedEventArgs e)
		{
			// A fresh popup is built on every click and seeded with the inline box text, whether
			// or not that text was committed.
			this.CreatePopupWindow();
			this.popupInput.Text = this.inputBox.Text;

			this.popupWindow.Width = 200;
			this.popupWindow.Height = 200;
			
			// The popup opens at the screen position of the container's top-left corner, then
			// shifts to stay inside the work area.
			Point _pt = containerBorder.PointToScreen(new Point(0.0, 0.0));					
			double _left = _pt.X;
			double _top = _pt.Y;
			
			// keep the popup window inside the work area
			if(_pt.X + this.popupWindow.Width > System.Windows.SystemParameters.WorkArea.Right) 
			{
				// For example, with the corner at X 1800, a width of 200 and a work-area right
				// edge of 1920, the overflow is 80 and the popup moves left to 1720. The same
				// shift applies vertically.
				_left -= (_pt.X + this.popupWindow.Width - System.Windows.SystemParameters.WorkArea.Right);
			}
			
			if(_pt.Y + this.popupWindow.Height > System.Windows.SystemParameters.WorkArea.Bottom) 
			{
				_top -= (_pt.Y + this.popupWindow.Height - System.Windows.SystemParameters.WorkArea.Bottom);
			}

			this.popupWindow.Left = _left;
			this.popupWindow.Top = _top;
						
			// ShowDialog blocks here until one of the close paths calls ClosePopupWindow.
			this.popupWindow.ShowDialog();
		}
		private void OnPopupInputPreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
		{							
			if(e.Key == Key.Escape)
			{
				// Escape closes the popup and discards its text.
				this.ClosePopupWindow();
				this.inputBox.Focus();
			}
			else if(e.Key == Key.Return)
			{
				if(this.submitModifierDown)
				{
					// Ctrl+Return commits the popup text to the inline box and the current value,
					// raising the change event when the text differs.
					bool changed = (string)propertyTagValue != this.popupInput.Text;
					this.currentText = this.inputBox.Text = this.popupInput.Text;
					propertyTagValue = this.currentText;
					if(changed)
					{
						this.OnValueChanged(EventArgs.Empty);
						oldValue = this.currentText;
					}
					this.ClosePopupWindow();
					this.inputBox.Focus();
				}
				else
				{
					// Without Ctrl held, Return does not commit; it inserts the resolved text at
					// the caret and moves the caret two characters past the old caret position.
					int _coff = this.popupInput.SelectionStart;
					string _cstr = this.popupInput.Text.Substring(0, this.popupInput.SelectionStart)
								+ StringDecoder.Decrypt(957506329)
								+ this.popupInput.Text.Substring(this.popupInput.SelectionStart);

					this.popupInput.Text = _cstr;		
					this.popupInput.SelectionStart = _coff + 2;
				}
			}

			// This check runs after the Return branch, so the flag is set on Ctrl's own key-down
			// and read by a later Return.
			if(e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl)
			{
				this.submitModifierDown = true;
			}
		}
		private void OnPopupInputPreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
		{
			if(e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl)
			{
				this.submitModifierDown = false;
			}
		}
		private void OnPinButtonClick(object sender, System.Windows.RoutedEventArgs e)
		{
			// Pin closes the popup without copying its text back.
			this.ClosePopupWindow();
			this.inputBox.Focus();
		}
		private void OnCloseButtonClick(object sender, System.Windows.RoutedEventArgs e)
		{
			// Close copies the popup text into the inline box but neither updates propertyTagValue
			// nor raises the change event. The refocused box commits the text later, on losing
			// focus or on Return, if it differs from the stored value.
			this.currentText = this.inputBox.Text = this.popupInput.Text;
			this.ClosePopupWindow();
			this.inputBox.Focus();
		}
	}
}
