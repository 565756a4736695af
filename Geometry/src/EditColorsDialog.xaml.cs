/*
 * Shows the entries of an IPathElement as rows in ItemList, one row per index, and picks each
 * row's kind from the IFileBacked link and group flags or else from the entry's runtime value
 * type. SetModel loads a model, and each row edit goes back through TryUpdate. An accepted edit
 * re-adds only that row, while a rejected one rebuilds the whole list from the model. Window
 * height follows the row count, clamped to between 2 and maxVisibleRows, and DialogResult is true
 * only after OK.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Geometry
{
  public partial class ConfigWindow : Window
  {
    /// <summary>
    /// Model currently shown; when null the list is rebuilt empty and AddItem is never reached.
    /// </summary>
    private IPathElement items;
    /// <summary>
    /// Cap on how many rows the window height grows to fit; further rows need scrolling.
    /// </summary>
    private int maxVisibleRows;
    /// <summary>
    /// When true, names are translated and passed through SelectString together with the row index;
    /// SetAllowResize sets it.
    /// </summary>
    private bool localizeNames;
    /// <summary>
    /// Set only by OK; OnClosing turns it into DialogResult.
    /// </summary>
    private bool accepted;
    /// <summary>
    /// Row count at the last UpdateHeight, so OnValueChanged can skip resizing when the count is
    /// unchanged.
    /// </summary>
    private int lastItemCount;
    /// <summary>
    /// When false, Point3D text is cut at its last semicolon; SetReadOnly sets it.
    /// </summary>
    private bool keepFullText;

    public void SetModel(IPathElement model)
    {
      this.LoadItems(model, false);
    }

    public void SetAllowResize(bool value)
    {
      this.localizeNames = value;
    }

    public void SetReadOnly(bool value)
    {
      this.keepFullText = value;
    }

    public ConfigWindow()
    {
      this.maxVisibleRows = 30;
      this.localizeNames = true;
      this.InitializeComponent();
      this.keepFullText = false;
      // The window starts with a tool-window frame when the current settings' startup options
      // contain the decoded entry.
      if (TextFormatter.GetStartupOptions(AppSettings.GetCurrent(), 960, 918).Contains(StringDecoder.DecryptString(1890623601)))
        this.WindowStyle = WindowStyle.ToolWindow;
      this.LocalizeButtons();
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
      // Ctrl+Space toggles between a borderless and a tool-window frame, changing Height by 20 for
      // the title bar; the switch to borderless is blocked by a startup option.
      if (e.Key == Key.Space && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
      {
        if (this.WindowStyle == WindowStyle.None)
        {
          this.WindowStyle = WindowStyle.ToolWindow;
          this.Height += 20.0;
        }
        else if (!TextFormatter.GetStartupOptions(AppSettings.GetCurrent(), 741, 691).Contains(StringDecoder.Decrypt(957506255)))
        {
          this.WindowStyle = WindowStyle.None;
          this.Height -= 20.0;
        }
        e.Handled = true;
      }
      base.OnKeyDown(e);
    }

    private void LocalizeButtons()
    {
      this.OkButton.Content = Localizer.Creator.Translate(StringDecoder.ResolveString(1017064551));
      this.CancelButton.Content = Localizer.Creator.Translate(StringDecoder.DecodeString6(224054072));
    }

    private void OnOkClick(object sender, RoutedEventArgs e)
    {
      this.accepted = true;
      this.Close();
    }

    private void OnCancelClick(object sender, RoutedEventArgs e)
    {
      this.Close();
    }

    private void LoadItems(IPathElement source, bool refreshOnly = false)
    {
      IPathElement previous = this.items;
      // A refresh proceeds only for the model already shown; any other source leaves everything
      // untouched.
      if (refreshOnly && previous != source)
        return;
      this.items = source;
      if (this.items == null)
      {
        this.ItemList.RebuildRows(-1);
      }
      else
      {
        // A new model passes 0 to RebuildRows, and the same model passes its current count; a null
        // model passed -1 above.
        this.ItemList.RebuildRows(this.items != previous ? 0 : this.items.GetCount());
        for (int index = 0; index < this.items.GetCount(); ++index)
          this.AddItem(index);
        // Each value returned is used as a row index to collapse, after all rows exist.
        int[] collapsed = this.items.GetCounts();
        for (int index = 0; index < collapsed.Length; ++index)
          this.ItemList.CollapseItem(collapsed[index]);
        this.ItemList.SetSelectedIndices(this.items.GetSegmentIndices());
        // Only models that also implement IScriptObject change the message banner; for other
        // models it keeps its state.
        IScriptObject scriptObject = this.items as IScriptObject;
        if (scriptObject != null)
        {
          string message = scriptObject.GetStatusMessage();
          if (message != null && message != StringDecoder.DecryptString2(687115555))
          {
            this.MessageLabel.Content = message;
            this.MessageBorder.Visibility = Visibility.Visible;
            // Showing or hiding the banner changes the space outside the list, so height is
            // recomputed in both branches.
            this.UpdateHeight();
          }
          else
          {
            this.MessageBorder.Visibility = Visibility.Collapsed;
            this.UpdateHeight();
          }
        }
      }
      this.ItemList.RefreshAll();
      if (refreshOnly)
        this.items = previous;
    }

    private void AddItem(int index)
    {
      object value = this.items.GetValue(index);
      string name = this.items.GetName(index);
      // Entries without a name get no row, and their fonts are not set either.
      if (name == null)
        return;
      string label = this.localizeNames
        ? SplineShape.SelectString(Localizer.Creator.Translate(name), StringDecoder.DecodeString(540081721), index.ToString(), 185, 197)
        : name;
      IFileBacked fileBacked = this.items as IFileBacked;
      // Link and group flags are tested before the value type, so they win over it.
      if (fileBacked != null && fileBacked.IsLinkItem(index))
        this.ItemList.AddLinkItem(label, value, index);
      else if (fileBacked != null && fileBacked.IsGroupItem(index))
        this.ItemList.AddGroupItem(label, value, index);
      else if (value is bool)
        this.ItemList.AddNumberItem(label, value, index);
      else if (value is string)
        this.ItemList.AddBoolItem(label, value, index);
      else if (value is Color)
        this.ItemList.AddDateItem(label, value, index);
      else if (value is Array)
        this.ItemList.AddLabelItem(label, value, index);
      else if (value is Point3D)
      {
        string text = value.ToString();
        if (!this.keepFullText)
        {
          // For text "1;2;3" the cut at the last ';' leaves "1;2".
          int cut = text.LastIndexOf(';');
          if (cut >= 0)
            text = text.Remove(cut);
        }
        this.ItemList.AddBoolItem(label, text, index);
      }
      else if (value != null)
        this.ItemList.AddBoolItem(label, value.ToString(), index);
      // Fonts are applied only once the model reports it is ready.
      if (!this.items.IsReady())
        return;
      FontFamily fontFamily = this.items.GetFontFamily(index);
      if (fontFamily != null)
        this.ItemList.SetItemFontFamily(index, fontFamily);
    }

    private void OnValueChanged(object sender, EventArgs e)
    {
      ValueEditorBase editor = sender as ValueEditorBase;
      // On success only the edited row is re-added, then fonts are reapplied to every row.
      if (this.items.TryUpdate(this.ItemList.IndexOfItem(editor), editor.GetValue()))
      {
        this.AddItem(this.ItemList.IndexOfItem(editor));
        if (this.items.IsReady())
        {
          for (int index = 0; index < this.items.GetCount(); ++index)
          {
            FontFamily fontFamily = this.items.GetFontFamily(index);
            if (fontFamily != null)
              this.ItemList.SetItemFontFamily(index, fontFamily);
          }
        }
      }
      else
      {
        // A rejected value makes the list clear and reload from the model, discarding what was
        // typed.
        this.ItemList.RebuildRows(0);
        this.LoadItems(this.items, false);
      }
      if (this.lastItemCount == this.ItemList.ItemCount)
        return;
      this.UpdateHeight();
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
      this.UpdateHeight();
    }

    private void UpdateHeight()
    {
      this.lastItemCount = this.ItemList.ItemCount;
      // Window size minus the list row's actual height gives the space taken by everything except
      // the list.
      double chrome = PositionComparer.GetElementSize(this, 1015, 990) - this.RootGrid.RowDefinitions[1].ActualHeight;
      // For example, 45 items give 30 rows, while 1 or 0 items give 2.
      int rows = Math.Max(2, Math.Min(this.ItemList.ItemCount, this.maxVisibleRows));
      double height = chrome + this.ItemList.RowHeight * rows;
      this.Height = height + this.ItemList.Margin.Top + this.ItemList.Margin.Bottom + 1.0;
      this.ItemList.RefreshAll();
    }

    private void OnClosing(object sender, CancelEventArgs e)
    {
      // Cancel or closing from the frame leaves accepted false, so DialogResult becomes false.
      this.DialogResult = new bool?(this.accepted);
    }
  }
}
