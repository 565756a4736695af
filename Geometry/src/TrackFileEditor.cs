/*
 * Two row editors for a path string, each a borderless text box beside a narrow browse button in a
 * two-column grid placed into a row border by SetContainer. Typed text is committed on Return, or
 * when the text box loses focus while the button does not hold it; Escape restores the last
 * committed value without raising a change. The button opens a file dialog or a folder dialog, and
 * a confirmed choice that differs from the current value is written the same way. The cached
 * field, the inherited propertyTagValue and oldValue hold the current, committed and restore
 * values, and buttonFocused links the button's focus to the text box's commit.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Geometry
{
  public class TrackFileEditor : ValueEditorBase
  {
    /// <summary>
    /// Last text copied between the text box and the property value.
    /// </summary>
    private string cached;

    /// <summary>
    /// True from the first GotFocus until LostFocus, so select-all happens only when focus enters
    /// the text box.
    /// </summary>
    private bool focussed;

    private TextBox content;
    private Button button;
    /// <summary>
    /// Set while the button holds focus; OnLostFocus reads it to skip the commit and keep the
    /// button visible.
    /// </summary>
    private bool buttonFocused;
    /// <summary>
    /// A new dialog is created on each click.
    /// </summary>
    private Microsoft.Win32.OpenFileDialog fd;

    private Grid grid;

    public TrackFileEditor(TrackView ppg) : base(ppg)
    {
      content = new TextBox();
      content.Background = Brushes.Transparent;
      content.Padding = new System.Windows.Thickness(0);
      content.BorderThickness = new System.Windows.Thickness(0);
      content.VerticalContentAlignment = VerticalAlignment.Center;
      content.GotFocus += OnGotFocus;
      content.LostFocus += OnLostFocus;
      content.KeyDown += OnKeyDown;
      content.TextWrapping = TextWrapping.NoWrap;
      // The grid has two columns, so SetColumn(content, 0) below replaces this setting.
      Grid.SetColumn(content, 2);

      button = new Button();
      button.Content = (Canvas)ppg.Resources["./icons/filesave.png"];
      button.Click += OnButtonClick;
      button.Visibility = Visibility.Hidden;
      button.GotFocus += OnButtonGotFocus;
      button.LostFocus += OnButtonLostFocus;
      // Half the row height, for example 10 for a RowHeight of 20.
      button.Width = ppg.RowHeight*0.5;

      grid = new Grid();
      grid.Margin = new System.Windows.Thickness(2, 0, 0, 0);
      grid.Children.Add(content);
      grid.Children.Add(button);
      grid.ColumnDefinitions.Add(new ColumnDefinition());
      grid.ColumnDefinitions.Add(new ColumnDefinition());

      Grid.SetColumn(content,0);
      Grid.SetColumn(button,1);

      // Reset needs button.Width, so it runs only after the button is configured.
      Reset();
    }

    public override void Reset()
    {
      content.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
      // Text column gets the track width minus the button and 4 units, for example 150 - 10 - 4 =
      // 136; Math.Max keeps it at least 1 when the track is narrower than that.
      grid.ColumnDefinitions[0].Width = new System.Windows.GridLength(Math.Max(1, page.TrackWidth-button.Width-4));
      grid.ColumnDefinitions[1].Width = new System.Windows.GridLength(button.Width);
    }
    public override void SetContainer(System.Windows.Controls.Border border)
    {
      base.SetContainer (border);
      // The grid becomes the border's only child.
      border.Child= grid;
    }
    private void OnButtonLostFocus (Object sender, System.Windows.RoutedEventArgs e)
    {
      buttonFocused = false;
    }
    private void OnButtonGotFocus (Object sender, System.Windows.RoutedEventArgs e)
    {
      this.buttonFocused = true;
      button.Visibility = Visibility.Visible;
    }
    /// <summary>
    /// When focus has moved to the button, the commit is skipped; it happens on a later LostFocus
    /// once the button no longer holds focus.
    /// </summary>
    private void OnLostFocus(Object sender, System.Windows.RoutedEventArgs e)
    {
      this.focussed = false;
      if (!this.buttonFocused) {
        button.Visibility = Visibility.Hidden;

        // String comparison is by value, so unchanged text raises no event; propertyTagValue is
        // set before OnValueChanged, and oldValue after it, so Escape later returns to this
        // committed value.
        if ((string)this.propertyTagValue != this.content.Text) {
          this.cached = this.content.Text;
          this.propertyTagValue = this.cached;
          this.OnValueChanged(EventArgs.Empty);
          this.oldValue = this.cached;
        }
      }

      // Collapse the selection and scroll back so the start of a long path is shown.
      this.content.SelectionStart = 0;
      this.content.SelectionLength = 0;
      this.content.ScrollToHome();
    }
    private void OnGotFocus(Object sender, System.Windows.RoutedEventArgs e)
    {
      if (!this.focussed) {
        this.focussed = true;
        content.CaretIndex = 0;
        content.SelectionLength = content.Text.Length;
      }
      // A locked editor keeps its button hidden on focus.
      if (!this.isLocked){
        button.Visibility = Visibility.Visible;
      }
    }
    /// <summary>
    /// Loads the property value into the text box and makes it the Escape baseline; the value is
    /// cast to string.
    /// </summary>
    protected override void RefreshDisplay()
    {
      this.cached = (string)propertyTagValue;
      content.Text = this.cached;
      this.oldValue = this.cached;
    }
    public override void ApplyFontFamily (System.Windows.Media.FontFamily family)
    {
      base.ApplyFontFamily (family);
      content.FontFamily = family;
      content.InvalidateVisual ();
    }

    /// <summary>
    /// Unlocking shows the button even when nothing is focused.
    /// </summary>
    protected override void UpdateEnabledState()
    {
      content.IsReadOnly = isLocked;
      button.Visibility = this.isLocked ? Visibility.Hidden : Visibility.Visible;
    }

    private void OnKeyDown(Object sender, System.Windows.Input.KeyEventArgs e)
    {
      // Escape writes oldValue back into the text box and the property without calling
      // OnValueChanged.
      if (e.Key == System.Windows.Input.Key.Escape) {
        this.cached = (string)this.oldValue;
        this.content.Text = cached;
        this.propertyTagValue = this.cached;
      } else if (e.Key == System.Windows.Input.Key.Return) {
        // Same commit as OnLostFocus, so Return commits without leaving the field.
        if ((string)this.propertyTagValue != this.content.Text) {
          this.cached = this.content.Text;
          this.propertyTagValue = this.cached;
          this.OnValueChanged(EventArgs.Empty);
          this.oldValue = this.cached;
        }
      }
    }

    private void OnButtonClick (Object sender, System.Windows.RoutedEventArgs e)
    {
      fd
        = new Microsoft.Win32.OpenFileDialog();
      // The dialog opens on the current text.
      fd.FileName = content.Text;

      Nullable<bool> result = fd.ShowDialog();
      // ShowDialog returns a nullable bool; only true is handled, so false or null leaves
      // everything unchanged.
      if (result == true) {
        if ((string)this.propertyTagValue!=fd.FileName) {
          // oldValue keeps the previous value, for example picking "b" over "a" leaves oldValue
          // "a", so Escape afterwards restores "a".
          this.oldValue = this.cached;
          this.content.Text = fd.FileName;
          this.cached = fd.FileName;
          this.propertyTagValue = fd.FileName;
          this.OnValueChanged (EventArgs.Empty);
        }
        // Focus returns to the text box after any confirmed choice, changed or not.
        content.Focus();
      }

    }
  }

  /// <summary>
  /// Folder counterpart of TrackFileEditor. It works the same way but browses with the Windows Forms
  /// folder dialog.
  /// </summary>
  public class TrackFolderEditor : ValueEditorBase
  {
    private string cached;

    private bool focussed;

    private TextBox content;
    private Button button;
    private bool buttonFocused;
    /// <summary>
    /// Windows Forms dialog, so its result is compared with DialogResult rather than a nullable
    /// bool.
    /// </summary>
    private System.Windows.Forms.FolderBrowserDialog fd;
    private Grid grid;

    public TrackFolderEditor(TrackView ppg) : base(ppg)
    {
      content = new TextBox();
      content.Background = Brushes.Transparent;
      content.Padding = new System.Windows.Thickness(0);
      content.BorderThickness = new System.Windows.Thickness(0);
      content.VerticalContentAlignment = VerticalAlignment.Center;
      content.GotFocus += OnGotFocus;
      content.LostFocus += OnLostFocus;
      content.KeyDown += OnKeyDown;
      content.TextWrapping = TextWrapping.NoWrap;
      // Replaced by SetColumn(content, 0) below.
      Grid.SetColumn(content, 2);

      button = new Button();
      button.Content  = (Canvas)ppg.Resources["./icons/open.png"];
      button.Click += OnButtonClick;
      button.Visibility = Visibility.Hidden;
      button.GotFocus += OnButtonGotFocus;
      button.LostFocus += OnButtonLostFocus;
      button.Width = ppg.RowHeight*0.5;

      grid = new Grid();
      grid.Margin = new System.Windows.Thickness(2, 0, 0, 0);
      grid.Children.Add(content);
      grid.Children.Add(button);
      grid.ColumnDefinitions.Add(new ColumnDefinition());
      grid.ColumnDefinitions.Add(new ColumnDefinition());

      Grid.SetColumn(content,0);
      Grid.SetColumn(button,1);

      // Runs after the button width is set, since Reset uses it to size the columns.
      Reset();
    }
    public override void Reset()
    {
      content.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
      // Same sizing as the file editor: track width minus button width and 4, at least 1.
      grid.ColumnDefinitions[0].Width = new System.Windows.GridLength(Math.Max(1, page.TrackWidth-button.Width-4));
      grid.ColumnDefinitions[1].Width = new System.Windows.GridLength(button.Width);
    }
    public override void SetContainer(System.Windows.Controls.Border border)
    {
      base.SetContainer (border);
      border.Child= grid;
    }

    public override void ApplyFontFamily (System.Windows.Media.FontFamily family)
    {
      base.ApplyFontFamily (family);
      content.FontFamily = family;
      content.InvalidateVisual ();
    }
    private void OnButtonLostFocus (Object sender, System.Windows.RoutedEventArgs e)
    {
      buttonFocused = false;
    }
    private void OnButtonGotFocus (Object sender, System.Windows.RoutedEventArgs e)
    {
      this.buttonFocused = true;
      button.Visibility = Visibility.Visible;
    }
    /// <summary>
    /// Commit rules match the file editor: skipped while the button has focus, otherwise only a
    /// changed text is written and announced.
    /// </summary>
    private void OnLostFocus(Object sender, System.Windows.RoutedEventArgs e)
    {
      this.focussed = false;
      if (!this.buttonFocused) {
        button.Visibility = Visibility.Hidden;

        if ((string)this.propertyTagValue != this.content.Text) {
          this.cached = this.content.Text;
          this.propertyTagValue = this.cached;
          this.OnValueChanged(EventArgs.Empty);
          this.oldValue = this.cached;
        }
      }

      this.content.SelectionStart = 0;
      this.content.SelectionLength = 0;
      this.content.ScrollToHome();
    }
    private void OnGotFocus(Object sender, System.Windows.RoutedEventArgs e)
    {
      // Select-all only on the first focus after a LostFocus.
      if (!this.focussed) {
        this.focussed = true;
        this.content.CaretIndex = 0;
        this.content.SelectionLength = this.content.Text.Length;
      }
      if (!this.isLocked){
        button.Visibility = Visibility.Visible;
      }
    }
    protected override void RefreshDisplay()
    {
      // The cast requires the property value to be a string.
      this.cached = (string)propertyTagValue;
      content.Text = this.cached;
      this.oldValue = this.cached;
    }

    protected override void UpdateEnabledState()
    {
      content.IsReadOnly = isLocked;
      button.Visibility = this.isLocked ? Visibility.Hidden : Visibility.Visible;
    }
    private void OnKeyDown(Object sender, System.Windows.Input.KeyEventArgs e)
    {
      // Escape restores oldValue without raising a change; Return commits a changed text.
      if (e.Key == System.Windows.Input.Key.Escape) {
        this.cached = (string)this.oldValue;
        this.content.Text = cached;
        this.propertyTagValue = this.cached;
      } else if (e.Key == System.Windows.Input.Key.Return) {
        if ((string)this.propertyTagValue != this.content.Text) {
          this.cached = this.content.Text;
          this.propertyTagValue = this.cached;
          this.OnValueChanged(EventArgs.Empty);
          this.oldValue = this.cached;
        }
      }
    }

    private void OnButtonClick (Object sender, System.Windows.RoutedEventArgs e)
    {
      fd
        = new System.Windows.Forms.FolderBrowserDialog();
      // The description text goes through Localizer.Creator.Translate.
      fd.Description = Localizer.Creator.Translate("Select file to open");
      // The dialog starts at the path currently in the text box.
      fd.SelectedPath = content.Text;

      // Only OK is handled; any other result changes nothing.
      if (fd.ShowDialog() == System.Windows.Forms.DialogResult.OK){
        if ((string)this.propertyTagValue!=fd.SelectedPath) {
          // oldValue takes the value before the change, so Escape afterwards restores it.
          this.oldValue = this.propertyTagValue;
          this.content.Text = fd.SelectedPath;
          this.cached = fd.SelectedPath;
          this.propertyTagValue = fd.SelectedPath;
          this.OnValueChanged (EventArgs.Empty);
        }
        // Focus returns to the text box after any OK.
        content.Focus();
      }

    }
  }



}
