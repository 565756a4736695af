/*
 * Shows the entries of an ItemNode as editable rows in PageView inside a WPF dialog. LoadSource
 * fills the view through SetSource, which adds one row per entry with AddRow, hides the outline
 * entries and selects the face entries. AddRow chooses an editor kind from the entry's flags and
 * value type. When an editor reports a change, OnValueChanged writes it back through TryUpdate,
 * then either redraws that row or rebuilds the whole list. UpdateHeight sizes the window to the
 * visible rows and records their count, which OnValueChanged compares to decide whether to resize.
 * The accepted flag, set only by the OK handler, becomes DialogResult when the window closes.
 */
using TORVITRO.Motion;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public partial class OverlayWindow : Window
    {
        /// <summary>
        /// Node whose entries are shown; it is replaced by SetSource and read by every row and
        /// editor handler.
        /// </summary>
        private ItemNode source;
        /// <summary>
        /// Upper bound on rows counted by UpdateHeight; beyond this many visible rows the window
        /// stops growing.
        /// </summary>
        private int maxRows = 30;
        /// <summary>
        /// When true, AddRow puts the entry index into the translated label instead of showing the
        /// raw label.
        /// </summary>
        private bool showIndex = true;
        private bool accepted;
        /// <summary>
        /// Visible row count as of the last UpdateHeight, so OnValueChanged resizes only when that
        /// count has changed.
        /// </summary>
        private int lastVisibleCount;
        /// <summary>
        /// Read by AddRow for Point3D values; false trims each point's text at its last separator.
        /// </summary>
        private bool showFullPoint = false;

        public void LoadSource(ItemNode node)
        {
            // Passing false makes SetSource always adopt the node, rather than only refreshing
            // when the node is already the current one.
            this.SetSource(node, false);
        }

        public void SetShowLabels(bool value)
        {
            this.showIndex = value;
        }

        /// <summary>
        /// When false, Point3D values show without their text after the last separator (';' or ',').
        /// </summary>
        public void SetSuppressUpdates(bool value)
        {
            this.showFullPoint = value;
        }

        public OverlayWindow()
        {
            this.InitializeComponent();
            // Point3D values start out trimmed, whatever the field initialiser says.
            this.showFullPoint = false;
            if (ConfigCheck.HasSubstring(MotionScript.ToUpperCase(AppSettings.GetCommandLine(), 435, 386), "DefaultToolWindow", 195, 187))
            {
                WindowStyle = WindowStyle.ToolWindow;
            }
            this.LocalizeButtons();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Space)
            {
                if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                {
                    // Ctrl+Space switches between a borderless window and a tool window, changing
                    // the height by 20 in each direction to make room for the caption. The switch
                    // back to borderless is refused while the command-line check for
                    // DefaultToolWindow succeeds.
                    if (WindowStyle == WindowStyle.None)
                    {
                        WindowStyle = WindowStyle.ToolWindow;
                        this.Height += 20.0;
                    }
                    else if (!ConfigCheck.HasSubstring(MotionScript.ToUpperCase(AppSettings.GetCommandLine(), 600, 617), "DefaultToolWindow", 663, 751))
                    {
                        WindowStyle = WindowStyle.None;
                        this.Height -= 20.0;
                    }
                    // Only the Ctrl+Space combination is marked handled; a plain Space still
                    // reaches the base handler unhandled.
                    e.Handled = true;
                }
            }
            base.OnKeyDown(e);
        }

        private void LocalizeButtons()
        {
            this.OkButton.Content = Localizer.ResourceLookup.GetTranslation("+");
            this.CancelButton.Content = Localizer.ResourceLookup.GetTranslation("Clear");
        }

        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            // Must be set before closing, because OnClosing copies it into DialogResult. Cancel
            // leaves it false.
            this.accepted = true;
            SplineCurve2.CloseWindow(this, 537, 605);
        }

        private void OnCancelClick(object sender, RoutedEventArgs e)
        {
            SplineCurve2.CloseWindow(this, 540, 600);
        }

        private void SetSource(ItemNode node, bool refreshOnly = false)
        {
            // With refreshOnly, the call does nothing unless node is the current source. The old
            // source is restored at the end.
            ItemNode previous = this.source;
            if (refreshOnly)
            {
                if (!object.ReferenceEquals(previous, node))
                {
                    return;
                }
            }
            this.source = node;
            if (this.source == null)
            {
                // A null source clears the view with -1. Otherwise 0 is passed for a different
                // node, and the entry count when the same node is reloaded.
                this.PageView.RemoveFrom(-1);
            }
            else
            {
                this.PageView.RemoveFrom((this.source != previous) ? 0 : this.source.GetCount());
                for (int i = 0; i < this.source.GetCount(); i++)
                {
                    this.AddRow(i);
                }
                // Runs after every row exists, because hiding and selecting work on row indices
                // that AddRow has created.
                int[] outlineIndices = this.source.GetOutlineIndices();
                for (int j = 0; j < outlineIndices.Length; j++)
                {
                    this.PageView.HideItem(outlineIndices[j]);
                }
                this.PageView.SetSelectedIndices(this.source.GetFaceIndices());
                // The detail area is shown only for script targets whose description passes the
                // "2d" name check. The height is recalculated because this area takes up space.
                if (this.source is IScriptTarget)
                {
                    string text = (this.source as IScriptTarget).GetDescription();
                    if (text != null && Drill2.MatchesName(text, "2d", 693, 658))
                    {
                        this.StatusLabel.Content = text;
                        this.DetailBorder.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        this.DetailBorder.Visibility = Visibility.Collapsed;
                    }
                    this.UpdateHeight();
                }
            }
            this.PageView.RefreshLayout();
            // Puts back the earlier source after a refresh-only call, so the field is left as it
            // was before.
            if (refreshOnly) this.source = previous;
        }

        private void AddRow(int index)
        {
            object attributeValue = this.source.GetAttribute(index);
            string text = this.source.GetLabel(index);
            // An entry without a label adds no row. Later row indices still follow the entry
            // indices, not the row order.
            if (text == null)
            {
                return;
            }
            string shownLabel;
            if (!this.showIndex)
            {
                shownLabel = text;
            }
            else
            {
                shownLabel = TextFormatter.ReplacePlaceholder(Localizer.ResourceLookup.GetTranslation(text), ". ", index.ToString(), 886, 798);
            }
            string rowLabel = shownLabel;
            IValueProvider provider = this.source as IValueProvider;
            // The provider's hidden and read-only flags are checked before the value type, so they
            // take precedence over it. A null value that matches no flag adds no row, but its font
            // is still applied below.
            if (provider != null && provider.IsEntryHidden(index))
            {
                this.PageView.AddColorProperty(rowLabel, attributeValue, index);
            }
            else if (provider != null && provider.IsEntryReadOnly(index))
            {
                this.PageView.AddDateProperty(rowLabel, attributeValue, index);
            }
            else if (attributeValue is bool)
            {
                this.PageView.AddTextProperty(rowLabel, attributeValue, index);
            }
            else if (attributeValue is string)
            {
                this.PageView.AddChoiceProperty(rowLabel, attributeValue, index);
            }
            else if (attributeValue is Color)
            {
                this.PageView.AddNumberProperty(rowLabel, attributeValue, index);
            }
            else if (attributeValue is Array)
            {
                this.PageView.AddGroupProperty(rowLabel, attributeValue, index);
            }
            else if (attributeValue is Point3D)
            {
                string pointText = ValueConverter.ValueToString(attributeValue, 816, 876);
                if (!this.showFullPoint)
                {
                    // Drops the text from the last separator onward, using ';' whenever one is
                    // present. For example, "1;2;3" becomes "1;2".
                    pointText = pointText.Remove(pointText.LastIndexOf(pointText.Contains(";") ? ';' : ','));
                }
                this.PageView.AddChoiceProperty(rowLabel, pointText, index);
            }
            else if (attributeValue != null)
            {
                this.PageView.AddChoiceProperty(rowLabel, ValueConverter.ValueToString(attributeValue, 256, 348), index);
            }
            if (this.source.HasFill())
            {
                FontFamily font = this.source.GetFontFamily(index);
                if (font != null)
                {
                    this.PageView.SetItemFontFamily(index, font);
                }
            }
        }

        /// <summary>
        /// Both the update and the redraw take their index from the editor's position in PageView.
        /// </summary>
        private void OnValueChanged(object sender, EventArgs e)
        {
            EditorBase editor = sender as EditorBase;
            if (this.source.TryUpdate(this.PageView.IndexOfItem(editor), editor.GetValue()))
            {
                // After a successful update, only the changed row is added again. Fonts are
                // reapplied to all rows, since one edit may change the fonts of other entries.
                this.AddRow(this.PageView.IndexOfItem(editor));
                if (this.source.HasFill())
                {
                    for (int i = 0; i < this.source.GetCount(); i++)
                    {
                        FontFamily font = this.source.GetFontFamily(i);
                        if (font != null)
                        {
                            this.PageView.SetItemFontFamily(i, font);
                        }
                    }
                }
            }
            else
            {
                // A rejected update clears every row and rebuilds them all from the source, so the
                // view matches the node again.
                this.PageView.RemoveFrom(0);
                this.SetSource(this.source, false);
            }
            if (this.lastVisibleCount != this.PageView.GetVisibleCount())
            {
                this.UpdateHeight();
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.UpdateHeight();
        }

        /// <summary>
        /// Height = window chrome (header row included) + rowHeight × rows + panel margins + 1,
        /// with rows clamped to 2..maxRows. E.g. row height 20, 50 visible rows, margin 2: rows =
        /// 30, so 600 + 4 + 1 plus chrome.
        /// </summary>
        private void UpdateHeight()
        {
            // Must be recorded here, because OnValueChanged compares it against the current
            // visible count.
            this.lastVisibleCount = this.PageView.GetVisibleCount();
            // Chrome is the window's size less the current height of grid row 1, so the rows area
            // is measured from scratch each time.
            double chromeHeight = TrailVisual.GetElementSize(this, 1001, 906) - this.RootGrid.RowDefinitions[1].ActualHeight;
            int rowCount = Math.Max(2, Math.Min(this.PageView.GetVisibleCount(), this.maxRows));
            double windowHeight = chromeHeight + (double)this.PageView.GetRowHeight() * rowCount + this.PageView.Margin.Top + this.PageView.Margin.Bottom + 1.0;
            this.Height = windowHeight;
            this.PageView.RefreshLayout();
        }

        private void OnClosing(object sender, CancelEventArgs e)
        {
            // Closing by any route, including the Cancel button, reports accepted, which only
            // OnOkClick sets to true.
            DialogResult = new bool?(this.accepted);
        }

        /// <summary>
        /// Each static helper below carries out one operation on its leading arguments: it reads a
        /// property, concatenates, multiplies, subtracts, detaches a handler or sets a dependency
        /// property. The trailing integers play no part in the result.
        /// </summary>
        internal static int GetScrollValue(System.Windows.Forms.ScrollBar scrollBar, int key1, int key2)
        {
            return scrollBar.Value;
        }

        internal static string JoinText(object first, object second, int key1, int key2)
        {
            return string.Concat(first, second);
        }

        internal static SlimDX.Matrix MultiplyMatrices(SlimDX.Matrix first, SlimDX.Matrix second, int key1, int key2)
        {
            return first * second;
        }

        internal static float GetLineWidth(SlimDX.Direct3D9.Line line, int key1, int key2)
        {
            return line.Width;
        }

        internal static SlimDX.Vector3 SubtractVectors(SlimDX.Vector3 first, SlimDX.Vector3 second, int key1, int key2)
        {
            return SlimDX.Vector3.Subtract(first, second);
        }

        internal static void RemoveClickHandler(ButtonBase button, RoutedEventHandler handler, int key1, int key2)
        {
            button.Click -= handler;
        }

        internal static void SetPropertyValue(DependencyObject target, DependencyProperty property, object value, int key1, int key2)
        {
            target.SetValue(property, value);
        }
    }
}
