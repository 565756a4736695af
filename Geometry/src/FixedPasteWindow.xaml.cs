/*
 * Shows the slots of a BaseRecordSource as rows in a property grid inside a dialog, and reports
 * whether the user confirmed. LoadSource rebuilds the grid from the source, adding each slot
 * through AddItem, which picks a row kind from the slot's option state or value type; pins and
 * pinned offsets also come from the source. When an editor changes, OnItemChanged writes the value
 * back with SetSlot. It then refreshes that row, or reloads everything if the source rejects the
 * value. UpdateHeight sizes the window for between two and maxVisibleRows rows, and OnClosing
 * turns the accepted flag into DialogResult.
 */
using PririTra.Script;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Geometry
{
    /// <summary>
    /// FixedPasteWindow.xaml 的交互逻辑
    /// </summary>
    public partial class DialogWindow : Window
    {
        /// <summary>
        /// The record source whose slots fill the grid; when null, LoadSource calls RebuildRows(-1)
        /// and adds no rows.
        /// </summary>
        private BaseRecordSource source = null;

        /// <summary>
        /// Upper bound on the rows UpdateHeight makes room for; further rows get no extra window
        /// height.
        /// </summary>
        private int maxVisibleRows = 30;

        /// <summary>
        /// When true, AddItem runs each translated name through ReplaceText with the slot index as
        /// the replacement; when false the raw name is shown.
        /// </summary>
        private bool showIndex = true;

        /// <summary>
        /// Set only by the OK handler; OnClosing copies it into DialogResult, so any other way of
        /// closing yields false.
        /// </summary>
        private bool accepted = false;

        /// <summary>
        /// Visible row count recorded by the last UpdateHeight, so OnItemChanged resizes only when
        /// that count has changed.
        /// </summary>
        private int lastVisibleCount = 0;

        public void SetSource(BaseRecordSource value)
        {
            this.LoadSource(value, false);
        }

        /// <summary>
        /// Only controls whether slot indexes are put into captions, and takes effect for rows
        /// built afterwards.
        /// </summary>
        public void SetAllowEdit(bool value)
        {
            this.showIndex = value;
        }

        /// <summary>
        /// When false, a point's text is cut at its last separator before display; when true it is shown
        /// whole.
        /// </summary>
        private bool locked = false;

        /// <summary>
        /// Read by AddItem when formatting Point3D values, so only rows built afterwards are
        /// affected.
        /// </summary>
        public void SetLocked(bool value)
        {
            this.locked = value;
        }

        public DialogWindow()
        {
            InitializeComponent();
            this.locked = false;
            // The title bar is shown from the start only when the upper-cased edition contains the
            // decoded marker; otherwise the XAML style stands.
            if (Metrics.GetEdition().ToUpper().Contains(StringDecoder.DecryptString3(871140196)))
            {
                this.WindowStyle = WindowStyle.ToolWindow;
            }
            this.LocalizeButtons();
        }

        /// <summary>
        /// Ctrl+Space toggles the title bar. From None the window becomes ToolWindow and grows by
        /// 20 to keep its content area. Otherwise it drops to None and shrinks by 20, unless the
        /// edition contains a second marker, in which case nothing changes. The base handler runs
        /// in every case.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Space)
            {
                if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                {
                    if (this.WindowStyle == WindowStyle.None)
                    {
                        this.WindowStyle = WindowStyle.ToolWindow;
                        this.Height += 20.0;
                    }
                    else if (!Metrics.GetEdition().ToUpper().Contains(StringDecoder.DecodeString(1390533296)))
                    {
                        this.WindowStyle = WindowStyle.None;
                        this.Height -= 20.0;
                    }
                    e.Handled = true;
                }
            }
            base.OnKeyDown(e);
        }

        private void LocalizeButtons()
        {
            this.NumberHelper.Content = DocumentManager.Instance.Translate(StringDecoder.DecodeString2(417595468));
            this.cancelButton.Content = DocumentManager.Instance.Translate(StringDecoder.ResolveCachedString(1265196912));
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

        /// <summary>
        /// With keepCurrent false, value becomes the source and the rows are rebuilt. With
        /// keepCurrent true, the rebuild happens only when value already is the source, and the
        /// previous source is restored afterwards, so the field keeps its old value.
        /// </summary>
        private void LoadSource(BaseRecordSource value, bool keepCurrent = false)
        {
            BaseRecordSource previous = this.source;
            if (!keepCurrent || previous == value)
            {
                this.source = value;
                if (this.source == null)
                {
                    this.propertyGrid.RebuildRows(-1);
                }
                else
                {
                    // A new source passes 0 and a reload of the same source passes its slot count;
                    // reloading a 5-slot source passes 5.
                    this.propertyGrid.RebuildRows((this.source != previous) ? 0 : this.source.GetSlotCount());
                    int index;
                    for (index = 0; index < this.source.GetSlotCount(); index++)
                    {
                        this.AddItem(index);
                    }
                    // Pins are applied only after every row has been added, since PinItem names
                    // rows by index.
                    int[] pinned = this.source.GetSlots();
                    int pinIndex;
                    for (pinIndex = 0; pinIndex < pinned.Length; pinIndex++)
                    {
                        this.propertyGrid.PinItem(pinned[pinIndex]);
                    }
                    this.propertyGrid.SetPinnedIndices(this.source.GetSlotOffsets());
                    // Only script-loader sources can show the header; a null header, or one equal
                    // to the decoded marker, collapses the details border. Both branches resize
                    // because the border's visibility has just changed.
                    if (this.source is IScriptLoader)
                    {
                        string header = (this.source as IScriptLoader).GetHeaderText();
                        if (header != null && header != StringDecoder.DecryptString2(920046895))
                        {
                            this.titleLabel.Content = header;
                            this.detailsBorder.Visibility = Visibility.Visible;
                            this.UpdateHeight();
                        }
                        else
                        {
                            this.detailsBorder.Visibility = Visibility.Collapsed;
                            this.UpdateHeight();
                        }
                    }
                }
                this.propertyGrid.Reload();
            }
            if (keepCurrent)
            {
                this.source = previous;
            }
        }

        /// <summary>
        /// Builds the row for one slot; a null name skips the slot entirely, font step included.
        /// Checks run in this order: active option, busy option, then bool, string, Color, Array,
        /// Point3D, and any other non-null value. A null value without option state adds no row but
        /// still reaches the font step.
        /// </summary>
        private void AddItem(int index)
        {
            object value = this.source.GetSlotValue(index);
            string name = this.source.GetSlotName(index);
            if (name == null)
            {
                return;
            }
            string text = name;
            if (this.showIndex)
            {
                text = TextRendererBase.ReplaceText(DocumentManager.Instance.Translate(name), StringDecoder.DecodeText(1401823165), index.ToString(), 272, 355);
            }
            string caption = text;
            if (this.source is IOptionDescriber && (this.source as IOptionDescriber).IsActive(index))
            {
                this.propertyGrid.AddFrameItem(caption, value, index);
            }
            else if (this.source is IOptionDescriber && (this.source as IOptionDescriber).IsBusy(index))
            {
                this.propertyGrid.AddMarkerItem(caption, value, index);
            }
            else if (value is bool)
            {
                this.propertyGrid.AddShapeItem(caption, value, index);
            }
            else if (value is string)
            {
                this.propertyGrid.AddLinkItem(caption, value, index);
            }
            else if (value is System.Windows.Media.Color)
            {
                this.propertyGrid.AddImageItem(caption, value, index);
            }
            else if (value is Array)
            {
                this.propertyGrid.AddBoldItem(caption, value, index);
            }
            else if (value is Point3D)
            {
                // Cutting at the last separator drops the Z part: "1,2,3" becomes "1,2", and with
                // a comma decimal mark "1,5;2;3" becomes "1,5;2".
                string pointText = value.ToString();
                if (!this.locked)
                {
                    // The list separator is ';' when the culture's decimal mark is ',', else ','.
                    pointText = pointText.Remove(pointText.LastIndexOf(pointText.Contains(';') ? ';' : ','));
                }
                this.propertyGrid.AddLinkItem(caption, pointText, index);
            }
            else if (value != null)
            {
                this.propertyGrid.AddLinkItem(caption, value.ToString(), index);
            }
            // Fonts are applied only when the source reports its slots read-only; a null font
            // keeps the default.
            if (this.source.IsSlotReadOnly())
            {
                FontFamily font = this.source.GetSlotFont(index);
                if (font != null)
                {
                    this.propertyGrid.SetItemFontFamily(index, font);
                }
            }
        }

        /// <summary>
        /// If SetSlot accepts the value, only the edited row is rebuilt and fonts are reapplied to
        /// every slot. If it rejects the value, the grid is cleared and reloaded from the source,
        /// which discards the edit.
        /// </summary>
        private void OnItemChanged(object sender, EventArgs e)
        {
            ValueEditor editor = sender as ValueEditor;
            bool applied = this.source.SetSlot(this.propertyGrid.IndexOfItem(editor), editor.Value());
            if (applied)
            {
                this.AddItem(this.propertyGrid.IndexOfItem(editor));
                if (this.source.IsSlotReadOnly())
                {
                    int index;
                    for (index = 0; index < this.source.GetSlotCount(); index++)
                    {
                        FontFamily font = this.source.GetSlotFont(index);
                        if (font != null)
                        {
                            this.propertyGrid.SetItemFontFamily(index, font);
                        }
                    }
                }
            }
            else
            {
                this.propertyGrid.RebuildRows(0);
                this.LoadSource(this.source, false);
            }
            if (this.lastVisibleCount != this.propertyGrid.GetVisibleCount())
            {
                this.UpdateHeight();
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.UpdateHeight();
        }

        /// <summary>
        /// Example: ActualHeight 400, grid row 200, row height 20, 12 visible rows and margins 5
        /// and 5 give 200 + 240 + 10 + 1 = 451. With one visible row the count is clamped to 2,
        /// giving 251.
        /// </summary>
        private void UpdateHeight()
        {
            this.lastVisibleCount = this.propertyGrid.GetVisibleCount();
            double chromeHeight = this.ActualHeight - this.layoutGrid.RowDefinitions[1].ActualHeight;
            int rowCount = Math.Max(2, Math.Min(this.propertyGrid.GetVisibleCount(), this.maxVisibleRows));
            // The header row is already inside the chrome; the extra 1.0 avoids a partly hidden
            // last row.
            this.Height = chromeHeight + this.propertyGrid.GetRowHeight() * rowCount + this.propertyGrid.Margin.Top + this.propertyGrid.Margin.Bottom + 1.0;
            this.propertyGrid.Reload();
        }

        private void OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Whatever closed the window, DialogResult is true only after OK.
            base.DialogResult = new bool?(this.accepted);
        }
    }
}
