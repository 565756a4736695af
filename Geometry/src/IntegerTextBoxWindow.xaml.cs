/*
 * A WPF dialog with a caption label, one text box and OK and Cancel buttons: callers set the
 * caption and starting text, show it, then read the text back. Enter or OK records acceptance,
 * Escape or Cancel records rejection, and the Closing handler turns that flag into DialogResult.
 * Ctrl+Space toggles the title bar, changing the height by 20 with it. The class also holds small
 * static wrappers over library calls.
 */
using System.Windows;
using System.Windows.Input;

namespace Geometry
{
	public partial class InputDialog : Window
	{
		/// <summary>
		/// Set just before each Close call in the key and button handlers; closing any other way
		/// leaves it false, so DialogResult becomes false.
		/// </summary>
		private bool userClicked;

		public void SetCaption(string value)
		{
			this.CaptionLabel.Content = value;
		}

		public string GetValue()
		{
			return this.ValueBox.Text;
		}

		public void SetValue(string value)
		{
			this.ValueBox.Text = value;
		}

		public InputDialog()
		{
			InitializeComponent();
			// When the options text contains this marker, the dialog opens with a tool-window
			// title bar.
			if (AppSettings.GetOptions().ToString().Contains("setNumbersToModal"))
				WindowStyle = WindowStyle.ToolWindow;
			Init();
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			// Ctrl+Space adds or removes the title bar and moves the height by the same 20 in
			// either direction; removal is skipped when the options contain a certain marker.
			if (e.Key == Key.Space && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
			{
				if (WindowStyle == WindowStyle.None)
				{
					WindowStyle = WindowStyle.ToolWindow;
					this.Height += 20;
				}
				else if (!AppSettings.GetOptions().ToString().Contains("<unreadable 1>"))
				{
					WindowStyle = WindowStyle.None;
					this.Height -= 20;
				}
				// Marks the key consumed so later handlers on the route see it as handled.
				e.Handled = true;
			}
			base.OnKeyDown(e);
		}
		
		private void Init()
		{
			this.OkButton.Content = Localizer.Creator.Translate("TWO_DIGITS");
			this.CancelButton.Content = Localizer.Creator.Translate("TWO_DIGITS_ESCAPE");
		}

		private void textBox_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Escape)
			{
				this.userClicked = false;
				this.Close();
			}
			if (e.Key == Key.Return)
			{
				this.userClicked = true;
				this.Close();
			}
		}

		private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (this.Visibility == Visibility.Visible)
			{
				// The window height is set to the text box height each time it becomes visible.
				this.Height = this.ValueBox.Height;
				this.ValueBox.Focus();
			}
		}

		private void button_Click(object sender, RoutedEventArgs e)
		{
			this.userClicked = true;
			Close();
		}

		private void button2_Click(object sender, RoutedEventArgs e)
		{
			this.userClicked = false;
			Close();
		}

		public void FocusAndSelectText()
		{
			// Selecting the whole text first means the first keystroke replaces the starting
			// value.
			this.ValueBox.SelectionStart = 0;
			this.ValueBox.SelectionLength = this.ValueBox.Text.Length;
			this.ValueBox.Focus();
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			this.FocusAndSelectText();
			Diagnostics2.Update();
			if (AppSettings.GetOptions().ToString().Contains("<unreadable 2>"))
				this.Height += 20;
		}

		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// ShowDialog returns this value to the caller.
			DialogResult = this.userClicked;
		}

		internal static System.Windows.Media.Color CreateColor(float alpha, float red, float green, float blue, int key1, int key2)
		{
			return System.Windows.Media.Color.FromScRgb(alpha, red, green, blue);
		}

		internal static string GetEncodingName(System.Text.Encoding encoding, int key1, int key2)
		{
			return encoding.WebName;
		}

		/// <summary>
		/// The rect is passed by ref so ScaleRect changes the caller's own struct; Bottom is Y plus
		/// Height.
		/// </summary>
		internal static double GetRectBottom(ref System.Windows.Rect rect, int key1, int key2)
		{
			return rect.Bottom;
		}

		/// <summary>
		/// The caller owns the returned stream and must dispose it.
		/// </summary>
		internal static System.IO.FileStream OpenFile(string path, System.IO.FileMode mode, int key1, int key2)
		{
			return System.IO.File.Open(path, mode);
		}

		internal static void ScaleRect(ref System.Windows.Rect rect, double scaleX, double scaleY, int key1, int key2)
		{
			rect.Scale(scaleX, scaleY);
		}
	}
}
