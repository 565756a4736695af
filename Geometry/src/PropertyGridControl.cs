/*
 * Draws a two-column grid of ValueCell rows, with labels on the left, values on the right, a
 * vertical scroll bar and a column boundary that can be dragged. RecalculateLayout derives the row
 * height from the font and sets the scroll page from the control height. OnPaint then draws the
 * rows from the scroll position through DrawCell. A click selects a row and opens an inline text
 * box, and a second click on the same row opens a popup editor chosen by the runtime type of the
 * value. All editors report back through CommitEditorValue, which writes the row at _index and
 * raises ValueChanged, while HideEditors closes them with commits suppressed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace Geometry
{
    /// <summary>
    /// Property grid control
    /// </summary>
    [DefaultMember("Item")]
    public partial class PropertyGridControl : System.Windows.Forms.Control
    {
        /// <summary>
        /// Rows shown by the grid, in display order; row indices used by painting, hit testing and
        /// editing are positions in this list, and the scroll bar's Maximum is set to its count.
        /// </summary>
        private List<ValueCell> items;
        private List<ValueCell> secondaryItems;
        private bool showToolTips;
        private Color lineColor;
        private VScrollBar scrollBar;
        private int labelWidth;
        private int valueWidth;
        /// <summary>
        /// Height in pixels of every row, computed by RecalculateLayout; painting and hit testing
        /// divide or multiply by it.
        /// </summary>
        private int _rowHeight;
        /// <summary>
        /// Pen for row separator lines and brush for label backgrounds; UpdateDrawingObjects
        /// rebuilds both from lineColor and Dispose releases them.
        /// </summary>
        private Pen myPen;
        private SolidBrush defaultBrush;
        /// <summary>
        /// Current and previous mouse positions; their X difference is how far a splitter drag
        /// moves the column boundary.
        /// </summary>
        private System.Drawing.Point _moveLocation;
        private System.Drawing.Point _prevMoveLocation;
        /// <summary>
        /// True between a mouse press and release; while set, moves with the split cursor resize
        /// the columns instead of updating tooltips.
        /// </summary>
        private bool _mouseDown;
        private int _editID;
        /// <summary>
        /// Row whose editor is open or pending, or -1 when there is none; CommitEditorValue writes
        /// to items at this index.
        /// </summary>
        private int _index;
        /// <summary>
        /// Set when an editor is shown; DrawCell uses it with _index to draw the dropdown button,
        /// and OnMouseDown hides every editor when a click leaves it false.
        /// </summary>
        private bool _editorShown;
        /// <summary>
        /// Guards CommitEditorValue against re-entry while it hides the editor, since hiding the
        /// text box can raise LostFocus, which calls it again.
        /// </summary>
        private bool _committing;
        /// <summary>
        /// When true, the next CommitEditorValue call does nothing and clears the flag; HideEditors
        /// sets it so that hiding editors discards their text.
        /// </summary>
        private bool _suppressCommit;
        /// <summary>
        /// Set by DrawCell and Dispose, cleared by RefreshIfNeeded; it tells RefreshIfNeeded that a
        /// paint has drawn at least one cell.
        /// </summary>
        private bool _painted;
        private ToolTip _toolTip;
        private CultureInfo _currentDateFormat;
        /// <summary>
        /// Inline editor placed over the value cell; its text is read back on commit, and DrawCell
        /// uses it for the color swatch while a color row is being edited.
        /// </summary>
        protected TextBox textBox;
        protected ColorPopup colorEditor;
        protected FontPopup fontEditor;
        protected MultilineEditorForm stringEditor;
        protected DateTimePopup dateEditor;
        protected ListEditorForm listEditor;
        /// <summary>
        /// Handlers called by RaiseValueChanged with ItemEventArgs after a row value changes.
        /// </summary>
        private ItemEventHandler valueChanged;

        [DefaultValue(true)]
        public bool ShowToolTips
        {
            get
            {
                return showToolTips;
            }
            set
            {
                showToolTips = value;
            }
        }

        /// <summary>
        /// Width of the label column in pixels; setting it recomputes valueWidth from the control
        /// width, without changing row height or scroll range.
        /// </summary>
        [RefreshProperties(RefreshProperties.Repaint)]
        [DefaultValue(100)]
        public int LabelWidth
        {
            get
            {
                return labelWidth;
            }
            set
            {
                labelWidth = value;
                UpdateValueWidth();
            }
        }

        /// <summary>
        /// Value column width, derived by UpdateValueWidth from the control width minus labelWidth
        /// and the scroll bar; read-only and hidden from designer serialization.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public int ValueWidth
        {
            get
            {
                return valueWidth;
            }
        }

        /// <summary>
        /// 行の背景色を取得/設定する
        /// </summary>
        [RefreshProperties(RefreshProperties.Repaint)]
        [DefaultValue(typeof(System.Drawing.Color), "Control")]
        public System.Drawing.Color LineColor
        {
            get
            {
                return lineColor;
            }
            set
            {
                // Color.Empty is ignored, so the current pen and brush color stays; any other
                // color rebuilds them and repaints.
                if (value != System.Drawing.Color.Empty)
                {
                    lineColor = value;
                    UpdateDrawingObjects();
                }
            }
        }

        /// <summary>
        /// Property grid class constructor
        /// </summary>
        public PropertyGridControl()
        {
            // The scroll bar is docked right and added before RecalculateLayout runs, since that
            // method sets its range and visibility.
            items = new List<ValueCell>();
            secondaryItems = new List<ValueCell>();
            scrollBar = new VScrollBar();
            scrollBar.Dock = DockStyle.Right;
            scrollBar.LargeChange = 1;
            scrollBar.Scroll += new ScrollEventHandler(ScrollBar_Scroll);
            base.Controls.Add(scrollBar);
            BackColor = SystemColors.Window;
            myPen = new Pen(SystemColors.Control);
            defaultBrush = new SolidBrush(SystemColors.Control);
            labelWidth = 100;
            _committing = false;
            showToolTips = true;
            _toolTip = new ToolTip();
            // Row height and scroll range need the font, so they are computed here; labelWidth
            // must already be set because UpdateValueWidth runs at the end of RecalculateLayout.
            RecalculateLayout();
            // The inline text box is borderless and hidden until a value cell is clicked; losing
            // focus commits its text, so clicking elsewhere saves the edit.
            textBox = new TextBox();
            textBox.Visible = false;
            textBox.LostFocus += new EventHandler(CommitEditorValue);
            textBox.KeyDown += new KeyEventHandler(Editor_KeyDown);
            base.Controls.Add(textBox);
            textBox.BorderStyle = BorderStyle.None;
            // Every popup editor sends its ValueChanged to the same CommitEditorValue and its key
            // presses to Editor_KeyDown, which tell the editors apart by sender type.
            colorEditor = new ColorPopup(this);
            colorEditor.ValueChanged += new EventHandler(CommitEditorValue);
            colorEditor.KeyDown += new KeyEventHandler(Editor_KeyDown);
            dateEditor = new DateTimePopup(this);
            dateEditor.ValueChanged += new EventHandler(CommitEditorValue);
            dateEditor.KeyDown += new KeyEventHandler(Editor_KeyDown);
            fontEditor = new FontPopup(this);
            fontEditor.ValueChanged += new EventHandler(CommitEditorValue);
            fontEditor.KeyDown += new KeyEventHandler(Editor_KeyDown);
            listEditor = new ListEditorForm(this);
            listEditor.ValueChanged += new EventHandler(CommitEditorValue);
            listEditor.KeyDown += new KeyEventHandler(Editor_KeyDown);
            stringEditor = new MultilineEditorForm(this);
            stringEditor.ValueChanged += new EventHandler(CommitEditorValue);
            stringEditor.KeyDown += new KeyEventHandler(Editor_KeyDown);
            _currentDateFormat = Thread.CurrentThread.CurrentCulture;
        }

        /// <summary>
        /// Dispose control resources
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Releases the pen and brush, and sets _painted so that a RefreshIfNeeded loop still
            // running stops waiting for a paint.
            myPen.Dispose();
            defaultBrush.Dispose();
            _painted = true;

            base.Dispose(disposing);
        }
        /// <summary>
        /// Recalculate the row metrics when the font changes
        /// </summary>
        protected override void OnFontChanged(EventArgs e)
        {
            // Row height depends on the measured text height, so a font change recomputes it and
            // the scroll range.
            RecalculateLayout();
            base.OnFontChanged(e);
        }
        /// <summary>
        /// Recalculate the row metrics and refresh the display window
        /// </summary>
        protected override void OnSizeChanged(EventArgs e)
        {
            // A new height changes how many rows fit, and so the scroll page size and visibility;
            // a new width changes valueWidth.
            RecalculateLayout();
            Invalidate();
            base.OnSizeChanged(e);
        }
        /// <summary>
        /// Recalculate the row metrics when the control becomes visible
        /// </summary>
        protected override void OnVisibleChanged(EventArgs e)
        {
            if (Visible)
            {
                // Recomputed only on becoming visible; hiding the control keeps the last layout.
                RecalculateLayout();
            }
            base.OnVisibleChanged(e);
        }

        /// <summary>
        /// Update control data
        /// </summary>
        private void UpdateValueWidth()
        {
            // With zero width the previous valueWidth is kept. Example: Width 300, labelWidth 100
            // and a visible scroll bar 17 wide give 300 − 100 − 17 − 1 = 182; without the scroll
            // bar the result is 199.
            if (Width > 0)
            {
                if (scrollBar.Visible)
                    valueWidth = Width - labelWidth - scrollBar.Width - 1;
                else
                    valueWidth = Width - labelWidth - 1;
            }
        }

        /// <summary>
        /// Calculate the row height and the scroll range of the control
        /// </summary>
        private void RecalculateLayout()
        {
            Graphics graphics;
            int textHeight;
            graphics = CreateGraphics();
            textHeight = (int)UiHelpers.MeasureTextHeight(graphics, Font);
            // Row height is the measured text height, raised to at least ShapeDrawer.Spacing + 2,
            // plus 2 pixels; a measured height of 15 above that floor gives rows 17 high.
            _rowHeight = (textHeight < ShapeDrawer.Spacing + 2 ? ShapeDrawer.Spacing + 2 : textHeight) + 2;
            scrollBar.Minimum = 0;

            // LargeChange is the number of whole rows that fit; with Height 205 and rows 20 high
            // it is 10, and a control shorter than one row is clamped to 1.
            scrollBar.LargeChange = Height / _rowHeight;
            scrollBar.Maximum = items.Count;
            if (scrollBar.LargeChange < 1)
                scrollBar.LargeChange = 1;
            // The scroll bar only shows when there are more items than whole rows; 15 items
            // against a page of 10 show it, and its visibility then feeds into valueWidth.
            scrollBar.Visible = scrollBar.Maximum > scrollBar.LargeChange;

            UpdateValueWidth();
        }

        private void ScrollBar_Scroll(object sender, ScrollEventArgs e)
        {
            // Scrolling only moves scrollBar.Value, which OnPaint reads as the first drawn row, so
            // a repaint is all that is needed.
            Invalidate();
        }

        /// <summary>
        /// Call this method when the line color is modified
        /// </summary>
        protected void UpdateDrawingObjects()
        {
            // The old pen and brush are released before new ones are built from lineColor; the
            // repaint redraws separators and label backgrounds in the new color.
            if (myPen != null)
                myPen.Dispose();
            myPen = new System.Drawing.Pen(lineColor);
            if (defaultBrush != null)
                defaultBrush.Dispose();
            defaultBrush = new System.Drawing.SolidBrush(lineColor);
            Invalidate();
        }

        protected void ShowTextEditor(string text, int x, int y, int width)
        {
            // The text box is inset 5 pixels from x and narrowed by the same amount, brought above
            // the other child controls and its text selected so typing replaces it. It is then
            // focused, so a later loss of focus commits it.
            textBox.Text = text;
            textBox.Left = x + 5;
            textBox.Top = y;
            textBox.Width = width - 5;
            textBox.BringToFront();
            textBox.SelectAll();
            textBox.Show();
            textBox.Focus();
            _editorShown = true;
        }

        protected void ShowColorEditor(string text, int x, int y, int width)
        {
            // Popups are positioned in screen coordinates, so the cell point relative to this
            // control goes through PointToScreen; callers pass y one row below the cell so the
            // popup opens under it.
            colorEditor.SelectedColor = ConversionHelpers.ParseColor(text);
            colorEditor.Location = PointToScreen(new System.Drawing.Point(x, y));
            colorEditor.Width = width;
            _editorShown = true;
            colorEditor.ToggleDropDown();
        }

        protected void ShowDateEditor(string text, int x, int y, int width)
        {
            DateTime date;
            // Text that DateTime.TryParse cannot read under the current culture opens the picker
            // on today's date.
            if (!DateTime.TryParse(text, out date))
                date = DateTime.Today;
            dateEditor.SelectedDate = date;
            dateEditor.Location = PointToScreen(new System.Drawing.Point(x, y));
            _editorShown = true;
            dateEditor.ToggleDropDown();
        }

        protected void ShowFontEditor(string text, int x, int y, int width)
        {
            fontEditor.SelectedFont = ConversionHelpers.ParseFont(text);
            fontEditor.Location = PointToScreen(new System.Drawing.Point(x, y));
            fontEditor.Width = width;
            _editorShown = true;
            fontEditor.ToggleDropDown();
        }

        protected void ShowStringEditor(string text, int x, int y, int width)
        {
            stringEditor.Value(text);
            stringEditor.Location = PointToScreen(new System.Drawing.Point(x, y));
            stringEditor.Width = width;
            _editorShown = true;
            stringEditor.ToggleDropDown();
        }

        protected void ShowListEditor(string text, System.Array values, int x, int y, int width)
        {
            // The current text is set as the editor value, and the choices are turned into strings
            // through ConversionHelpers.ToStringArray before being handed over.
            listEditor.Value(text);
            listEditor.SetChoices(ConversionHelpers.ToStringArray(values));
            listEditor.Location = PointToScreen(new System.Drawing.Point(x, y));
            listEditor.Width = width;
            _editorShown = true;
            listEditor.ToggleDropDown();
        }

        private void Editor_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // Enter hides the sending editor and clears _suppressCommit, so the commit raised by
            // hiding, such as the text box's LostFocus, goes through; the multiline editor is
            // excluded so Enter stays inside its text.
            if (e.KeyCode == System.Windows.Forms.Keys.Return && !(sender is MultilineEditorForm))
            {
                _suppressCommit = false;
                ((Control)sender).Hide();
                return;
            }
            // Escape goes through HideEditors, which suppresses commits while closing every
            // editor, so the edit is dropped; other keys are marked unhandled.
            if (e.KeyCode == System.Windows.Forms.Keys.Escape)
                HideEditors();
            else
                e.Handled = false;
        }

        protected void CommitEditorValue(object sender, EventArgs e)
        {
            Control editor;
            ValueCell cell;
            string oldValue, newValue;
            // Handles every editor's ValueChanged and the text box's LostFocus. It reads the new
            // value from whichever editor sent the event, stores it in the row at _index, raises
            // ValueChanged when the formatted text changed, hides the editor and repaints.
            if (Disposing)
                return;
            editor = sender as Control;
            // Nothing is committed while a commit is running, without a valid row, or while
            // suppressed; the suppression flag is cleared here, so it swallows only one call.
            if (_committing || _index < 0 || _index >= items.Count || _suppressCommit)
            {
                _suppressCommit = false;
                return;
            }

            _committing = true;
            _editorShown = false;
            cell = items[_index];
            // The old formatted text is taken before the cell changes, so it can be compared with
            // newValue afterwards.
            oldValue = cell.FormattedValue;
            newValue = textBox.Text;

            // Typed editors store their typed value in cell.Value and take the comparison text
            // from the matching ConversionHelpers formatter or ToString; only the text box writes
            // cell.Text.
            if (editor is ColorPopup)
            {
                newValue = ConversionHelpers.FormatColor(colorEditor.SelectedColor);
                cell.Value = colorEditor.SelectedColor;
            }
            else if (editor is MultilineEditorForm)
            {
                newValue = stringEditor.Value();
                cell.Value = stringEditor.Value();
            }
            else if (editor is DateTimePopup)
            {
                newValue = dateEditor.SelectedDate.ToString();
                cell.Value = dateEditor.SelectedDate;
            }
            else if (editor is FontPopup)
            {
                newValue = ConversionHelpers.FormatFont(fontEditor.SelectedFont);
                cell.Value = fontEditor.SelectedFont;
            }
            else if (editor is ListEditorForm)
            {
                newValue = listEditor.Value();
                cell.Value = listEditor.Value();
            }
            else if (editor is TextBox)
            {
                newValue = editor.Text;
                cell.Text = newValue;
            }
            else if (cell.Value is string)
                cell.Value = newValue;

            // The comparison is on text, so recommitting the same color produces the same
            // formatted string and raises nothing.
            if (oldValue != newValue)
                RaiseValueChanged(new ItemEventArgs(cell, _index, oldValue, newValue));
            // Hiding inside the _committing window means a LostFocus raised by the hide returns
            // early instead of committing twice.
            if (editor.Visible)
                editor.Hide();
            Invalidate();
            _committing = false;
        }

        public void HideEditors()
        {
            // Hides every editor with commits suppressed, so the text box losing focus on hide
            // saves nothing. It then clears _index and _editID and repaints to remove the dropdown
            // buttons; the flag is cleared again at the end.
            _suppressCommit = true;
            textBox.Hide();
            colorEditor.Hide();
            dateEditor.Hide();
            fontEditor.Hide();
            stringEditor.Hide();
            listEditor.Hide();
            _editID = _index = -1;
            Invalidate();
            _suppressCommit = false;
        }

        /// <summary>
        /// Refreshing window
        /// </summary>
        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
        {
            int first, last, i;
            System.Drawing.Rectangle myRectangle;
            base.OnPaint(e);
            // Drawing starts at the scroll position and covers one more row than fit whole, so a
            // partly visible last row appears, capped at the item count; Value 3, Height 205 and
            // rows 20 high draw rows 3 to 13.
            first = scrollBar.Value;
            last = first + (Height / _rowHeight + 1);
            if (last > items.Count)
                last = items.Count;
            for (i = first; i < last; i++)
            {
                // The label cell spans 0 to labelWidth and the value cell starts one pixel further
                // right; the separator line is drawn along the bottom of the value cell only.
                myRectangle = new System.Drawing.Rectangle(0, (i - first) * _rowHeight, labelWidth, _rowHeight);
                DrawCell(e.Graphics, myRectangle, i, 0);
                myRectangle = new System.Drawing.Rectangle(labelWidth + 1, (i - first) * _rowHeight, valueWidth, _rowHeight);
                DrawCell(e.Graphics, myRectangle, i, 1);

                DrawSplitter(e.Graphics, myRectangle);
            }
        }

        /// <summary>
        /// Draw Splitter
        /// </summary>
        private void DrawSplitter(System.Drawing.Graphics graphics, System.Drawing.Rectangle area)
        {
            // The separator is drawn in the line color on the last pixel row of the area.
            graphics.DrawLine(myPen, area.Left, area.Bottom - 1, area.Right, area.Bottom - 1);
        }

        /// <summary>
        /// Control the draw work of each cell
        /// </summary>
        private void DrawCell(System.Drawing.Graphics graphics, System.Drawing.Rectangle area, int index, int column)
        {
            // Column 0 paints the label background and the DisplayText. Column 1 picks text and
            // adornments from the runtime type of the row value, narrowing myLeft and myWidth to
            // make room for swatches and buttons before the text is positioned.
            ValueCell myProperty = items[index];
            int myLeft = area.Left;
            int myWidth = area.Width;
            string myValue;
            bool drawText = true;

            if (column == 0)
            {
                // The fill stops one pixel short of the bottom, so the separator row stays
                // visible.
                graphics.FillRectangle(defaultBrush, area.Left, area.Top, area.Width, area.Height - 1);
                myValue = myProperty.DisplayText;
            }
            else
            {
                myValue = myProperty.FormattedValue;
                if (myProperty.Value is DateTime)
                    myValue = ((DateTime)myProperty.Value).ToString();
                if (myProperty.Value is Font)
                    myValue = ConversionHelpers.FormatFont((Font)myProperty.Value);

                // Booleans are drawn by ShapeDrawer.DrawConnector at a 13×13 aligned position, and
                // no text is drawn for them.
                if (myProperty.Value is bool)
                {
                    drawText = false;
                    System.Drawing.Point checkPosition = UiHelpers.GetAlignedPosition(myProperty.Alignment, area, new SizeF(13, 13));
                    if (checkPosition.X < area.Left)
                        checkPosition.X = area.Left + 1;
                    if (area.Width < 30)
                        checkPosition.X = (area.Width - 14) / 2 - 15;
                    ShapeDrawer.DrawConnector(graphics, checkPosition, myValue);
                }
                else if (myProperty.Value is Color)
                {
                    myValue = ConversionHelpers.FormatColor((Color)myProperty.Value);
                    // While a color row is being edited, the swatch follows the text being typed,
                    // and a dropdown button takes 20 more pixels at the right.
                    if (index == _index && _editorShown)
                    {
                        System.Drawing.Point buttonPosition = UiHelpers.GetAlignedPosition(HorizontalAlignment.Right, area, new SizeF(15, 14));
                        buttonPosition.X = buttonPosition.X - 2;
                        myWidth -= 20;
                        ShapeDrawer.DrawBranch(graphics, buttonPosition);
                        myValue = textBox.Text;
                    }
                    ShapeDrawer.DrawHighlightBox(graphics, area, ConversionHelpers.ParseColor(myValue));
                    // The text starts 19 pixels to the right, after the swatch, and its width
                    // shrinks by 16.
                    myLeft += 19;
                    myWidth -= 16;
                }
                else if (myProperty.Value is DateTime && index == _index && _editorShown)
                {
                    System.Drawing.Point buttonPosition = UiHelpers.GetAlignedPosition(HorizontalAlignment.Right, area, new SizeF(15, 14));
                    buttonPosition.X = buttonPosition.X - 2;
                    ShapeDrawer.DrawBranch(graphics, buttonPosition);
                    myWidth -= 15;
                }

                // Rows with a choice list show a button only while edited; other string rows being
                // edited get an arrow head instead, which stands for the multiline editor.
                if (myProperty.Items != null)
                {
                    if (index == _index && _editorShown)
                    {
                        System.Drawing.Point buttonPosition = UiHelpers.GetAlignedPosition(HorizontalAlignment.Right, area, new SizeF(15, 14));
                        buttonPosition.X = buttonPosition.X - 2;
                        ShapeDrawer.DrawBranch(graphics, buttonPosition);
                        myWidth -= 15;
                    }
                }
                else if (myProperty.Value is string && index == _index && _editorShown)
                {
                    System.Drawing.Point buttonPosition = UiHelpers.GetAlignedPosition(HorizontalAlignment.Right, area, new SizeF(15, 14));
                    buttonPosition.X -= 2;
                    ShapeDrawer.DrawArrowHead(graphics, buttonPosition);
                    myWidth -= 15;
                }
            }

            if (drawText)
            {
                // Text containing one StringDecoder marker is cut before a second decoded marker
                // and a decoded suffix is appended, so only its first part is shown.
                if (myValue.Contains(StringDecoder.DecodeText(1401822841)))
                    myValue = StringExtensions2.TakeBefore(myValue, StringDecoder.DecodeString4(978986911)) + StringDecoder.DecodeString4(978986910);
                // The font is cloned for each text cell and disposed after drawing; PositionLabel
                // takes the text by reference and may change it before it is drawn.
                System.Drawing.Font drawFont = (System.Drawing.Font)Font.Clone();
                System.Drawing.Rectangle myRectangle = new System.Drawing.Rectangle(myLeft, area.Y, myWidth, area.Height);
                System.Drawing.Point textPosition = UiHelpers.PositionLabel(myProperty.Alignment, myRectangle, graphics, drawFont, ref myValue);
                graphics.DrawString(myValue, drawFont, System.Drawing.Brushes.Black, textPosition);
                drawFont.Dispose();
            }
            // Tells RefreshIfNeeded that a cell was drawn.
            _painted = true;
        }

        public Rectangle GetValueRectangle(int displayIndex)
        {
            // The display index becomes a visible row by subtracting the scroll position; Value 3,
            // index 5 and row height 20 give a top of 40, and rows above the scroll position get a
            // negative top.
            int _myIndex = displayIndex - scrollBar.Value;
            return new System.Drawing.Rectangle(labelWidth, _rowHeight * _myIndex, valueWidth, _rowHeight);
        }

        public Rectangle GetLabelRectangle(int displayIndex)
        {
            // Same row arithmetic as GetValueRectangle, for the label column from x 0 to
            // labelWidth.
            int _myIndex = displayIndex - scrollBar.Value;
            return new System.Drawing.Rectangle(0, _rowHeight * _myIndex, labelWidth, _rowHeight);
        }
        /// <summary>
        /// Get the DisplayIndex of the value cell at the point
        /// </summary>
        public int GetLabelIndexAt(int x, int y)
        {
            // Returns the index of the visible row whose value rectangle holds the point, or -1
            // when x lies left of labelWidth or no visible row matches.
            int i, myTop, myBottom = 0;
            System.Drawing.Rectangle myRectangle;
            if (x < labelWidth)
                return -1;
            myTop = scrollBar.Value;
            myBottom = myTop + (Height / _rowHeight + 1);
            if (myBottom > items.Count)
                myBottom = items.Count;
            for (i = myTop; i < myBottom; i++)
            {
                myRectangle = GetValueRectangle(i);
                if (myRectangle.Contains(x, y))
                    return i;
            }
            return -1;
        }
        /// <summary>
        /// Get the DisplayIndex of the label cell at the point
        /// </summary>
        public int GetValueIndexAt(int x, int y)
        {
            // Returns the index of the visible row whose label rectangle holds the point, or -1
            // when x lies right of labelWidth; it scans the same visible range as OnPaint.
            int i, myTop, myButton = 0;
            System.Drawing.Rectangle myRectangle;
            if (x > labelWidth)
                return -1;

            myTop = scrollBar.Value;
            myButton = myTop + (Height / _rowHeight + 1);
            if (myButton > items.Count)
                myButton = items.Count;
            for (i = myTop; i < myButton; i++)
            {
                myRectangle = GetLabelRectangle(i);
                if (myRectangle.Contains(x, y))
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Invalidates the control and pumps TimerHelper until a paint has drawn a cell. If no row
        /// can be drawn, the loop does not run.
        /// </summary>
        public void RefreshIfNeeded()
        {
            // The loop waits only while a paint can draw a cell: handle created, control visible,
            // client area not empty, a row at the scroll position and the form not minimized.
            // Otherwise it returns right after invalidating.
            _painted = false;
            Invalidate();
            Form form = FindForm();
            while (!_painted && IsHandleCreated && Visible && ClientSize.Width > 0 && ClientSize.Height > 0
                && scrollBar.Value < items.Count && (form == null || form.WindowState != FormWindowState.Minimized))
                TimerHelper.Launch();
        }

        protected override void OnMouseDown(System.Windows.Forms.MouseEventArgs e)
        {
            int myIndex, previousIndex;
            System.Drawing.Rectangle myRectangle;
            ValueCell myProperty;
            string myValue;
            // The previous row is remembered, so a second click on it opens a popup while a click
            // on a new row shows the inline text box. _index and _editorShown are reset and a
            // synchronous repaint removes the old row's dropdown button first.
            previousIndex = _index;
            _editorShown = false;
            _index = -1;
            RefreshIfNeeded();
            _mouseDown = true;

            // Only rows in the current page are tested, from the scroll position for LargeChange
            // rows.
            for (myIndex = scrollBar.Value; myIndex < items.Count && myIndex < scrollBar.Value + scrollBar.LargeChange; myIndex++)
            {
                myRectangle = GetValueRectangle(myIndex);
                if (!myRectangle.Contains(e.Location))
                    continue;

                _editID = 1;
                _index = myIndex;
                myProperty = items[myIndex];
                myValue = myProperty.FormattedValue;

                if (myProperty.Value is Color)
                {
                    // On a first click, or any click while the color popup is visible, the text
                    // box appears after the 19-pixel swatch and 36 pixels narrower. A second click
                    // opens the popup on the typed text when the box is visible.
                    if (_index != previousIndex || colorEditor.Visible)
                    {
                        colorEditor.OpenDropDown();
                        if (!myProperty.ReadOnly)
                            ShowTextEditor(myProperty.FormattedValue, myRectangle.Left + 19, myRectangle.Top, valueWidth - 36);
                        Invalidate(myRectangle);
                    }
                    else
                    {
                        if (textBox.Visible)
                            myValue = textBox.Text;
                        ShowColorEditor(myValue, myRectangle.Left, myRectangle.Top + _rowHeight, valueWidth);
                    }
                }
                else if (myProperty.Value is bool)
                {
                    // Booleans toggle at once; the old value is rebuilt by negating the new one,
                    // so its text is "False" when the value became true.
                    myProperty.Value = !(bool)myProperty.Value;
                    Invalidate(GetValueRectangle(_index));
                    bool oldValue = !(bool)myProperty.Value;
                    RaiseValueChanged(new ItemEventArgs(myProperty, _index, oldValue.ToString(), myProperty.FormattedValue));
                }
                else if (myProperty.Value is DateTime)
                {
                    // Date rows follow the same two-click pattern, with the text box 17 pixels
                    // narrower to leave room for the button.
                    if (_index != previousIndex)
                    {
                        if (!myProperty.ReadOnly)
                            ShowTextEditor(myValue, myRectangle.Left, myRectangle.Top, valueWidth - 17);
                        Invalidate(myRectangle);
                    }
                    else
                        ShowDateEditor(myValue, myRectangle.Left, myRectangle.Top + _rowHeight, valueWidth);
                }
                else if (myProperty.Value is Font)
                {
                    // Font rows skip the text box and open the font popup straight away, clearing
                    // any pending suppression first.
                    _suppressCommit = false;
                    ShowFontEditor(myValue, myRectangle.Left, myRectangle.Top + _rowHeight, valueWidth);
                }
                else if (myProperty.Value != null && myProperty.Items != null)
                {
                    // Rows with a choice list mark the editor as shown even when read-only, so the
                    // selection survives until a second click opens the list.
                    if (_index != previousIndex)
                    {
                        if (!myProperty.ReadOnly)
                            ShowTextEditor(myValue, myRectangle.Left, myRectangle.Top, valueWidth - 17);
                        _editorShown = true;
                        Invalidate(myRectangle);
                    }
                    else
                        ShowListEditor(myValue, myProperty.Items.ToArray(), myRectangle.Left, myRectangle.Top + _rowHeight, valueWidth);
                }
                else if (_index != previousIndex)
                {
                    // On other rows, a first click shows the text box and a second click on a
                    // writable row opens the multiline string editor.
                    stringEditor.OpenDropDown();
                    if (!myProperty.ReadOnly)
                        ShowTextEditor(myValue, myRectangle.X, myRectangle.Y, valueWidth - 17);
                    Invalidate(myRectangle);
                }
                else if (!myProperty.ReadOnly)
                    ShowStringEditor(myValue, myRectangle.X, myRectangle.Y + _rowHeight, valueWidth);
                // Only the first row containing the point is handled.
                break;
            }

            // When no editor was opened, as after a boolean toggle or on a read-only color row,
            // HideEditors closes the old editors and drops the selection.
            if (!_editorShown)
                HideEditors();
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(System.Windows.Forms.MouseEventArgs e)
        {
            // Ends any splitter drag started by the press.
            _mouseDown = false;
            base.OnMouseUp(e);
        }

        protected override void OnMouseMove(System.Windows.Forms.MouseEventArgs e)
        {
            int valueRow, labelRow;
            string myValue;
            int myWidth;
            Graphics myGraphics;
            System.Drawing.SizeF myStringSize;
            int myAddend;
            // The previous position is kept, so a drag moves the split by the distance since the
            // last move.
            _prevMoveLocation = _moveLocation;
            _moveLocation = e.Location;
            if (_mouseDown)
            {
                // Dragging resizes only while the split cursor shows; moving from x 100 to 110
                // makes labelWidth 110 and valueWidth 172 from 182.
                if (Cursor == Cursors.VSplit)
                {
                    myAddend = _moveLocation.X - _prevMoveLocation.X;
                    labelWidth += myAddend;
                    valueWidth -= myAddend;
                    Invalidate();
                }
            }
            else if (e.X > labelWidth - 5 && e.X < labelWidth + 2)
            {
                // From 5 pixels left to 1 pixel right of the boundary, the split cursor appears
                // only over a row; the two lookups cover each side of labelWidth.
                valueRow = GetLabelIndexAt(e.X, e.Y);
                labelRow = GetValueIndexAt(e.X, e.Y);
                if (valueRow > -1 || labelRow > -1)
                    Cursor = Cursors.VSplit;
                else
                    Cursor = Cursors.Arrow;
            }
            else
            {
                Cursor = Cursors.Arrow;
                if (showToolTips)
                {
                    // The tooltip text starts as a cached StringDecoder string. Over a label it
                    // becomes the DisplayText, falling back to Caption when that is null or equals
                    // a decoded value, and is measured against labelWidth; over a value it becomes
                    // the formatted value.
                    myValue = StringDecoder.ResolveCachedString(1265196957);
                    valueRow = GetLabelIndexAt(e.X, e.Y);
                    labelRow = GetValueIndexAt(e.X, e.Y);
                    myWidth = valueWidth;
                    if (labelRow > -1)
                    {
                        myValue = items[labelRow].DisplayText;
                        if (myValue == null || myValue == StringDecoder.DecodeText(1401822842))
                            myValue = items[labelRow].Caption;
                        myWidth = labelWidth;
                    }
                    else if (valueRow > -1)
                        myValue = items[valueRow].FormattedValue;

                    if (myValue != StringDecoder.DecodeString3(1596659218))
                    {
                        myGraphics = CreateGraphics();
                        myStringSize = UiHelpers.MeasureTextSize(myGraphics, Font, myValue);
                        myGraphics.Dispose();
                        // Text that fits its column and lacks a decoded marker is swapped for a
                        // decoded string; SetToolTip runs only when the text differs from the
                        // current tooltip.
                        if ((int)myStringSize.Width < myWidth && !myValue.Contains(StringDecoder.DecryptString(428062859)))
                            myValue = StringDecoder.DecodeText(1401822842);
                        if (_toolTip.GetToolTip(this) != myValue)
                        {
                            _toolTip.SetToolTip(this, myValue);
                        }
                    }
                }
            }
            base.OnMouseMove(e);
        }

        protected void RaiseValueChanged(ItemEventArgs e)
        {
            // Handlers receive this control as sender; with none attached, nothing happens.
            if (this.valueChanged != null)
                this.valueChanged.Invoke(this, e);
        }
    }
}
