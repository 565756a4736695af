/*
 * Hosts a timeline control that places a ruler and a scrolling text list inside grids and keeps
 * the list's scroll offset, the horizontal scroll bar and the ruler's number range in step. Wheel,
 * scroll-bar and selection events all change or read textList.ScrollOffset and then call
 * UpdateRuler, so the ruler follows whichever source moved. Size and scroll-bar visibility changes
 * go through UpdateListSize, which resizes the list to the grid minus any visible bar and then
 * refreshes the ruler. A mouse press on the track turns its position into a row index using
 * lineHeight, which the constructor measures from formatted text before any handler is attached.
 * Of the static helpers at the end, only GetRectDimension uses its two integer keys.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.IO;
using System.Windows.Controls.Primitives;
using Geometry;

namespace Geometry
{
    /// <summary>
    /// Interaction logic for TimelineView.xaml
    /// </summary>
    public partial class TimelineView : UserControl
    {
        private RulerElement ruler;
        private ScrollingTextList textList;
        private double charWidth, lineHeight;
        private EventHandler rowClicked;
        private EventHandler actionClicked;

        /// <summary>
        /// Reports Hidden only when the queried row height equals a zero-pixel GridLength; any
        /// other height, including Auto, counts as Visible.
        /// </summary>
        public Visibility GetVerticalBarVisibility() { if (ScriptPanel.GetRowHeight(GridRowList.GetRow(CircleMeshBuilder.GetRowDefinitions(trackGrid, 729, 658), 1, 180, 213), 118, 0) == new GridLength(0)) return Visibility.Hidden; return Visibility.Visible; }

        public void SetVerticalBarVisibility(Visibility visibility)
        {
            // Any value other than Visible, including Collapsed, takes this path: row 1 of
            // trackGrid gets zero height, the bar is set to Hidden and the method returns early.
            if (visibility != Visibility.Visible) { trackGrid.RowDefinitions[1].Height = new GridLength(0);
            verticalScrollBar.Visibility = Visibility.Hidden; return; }
            StateChangeEventArgs.SetRowHeight(GridRowList.GetRow(CircleMeshBuilder.GetRowDefinitions(trackGrid, 157, 214), 1, 891, 794), InteropHelpers.GetAutoGridLength(247, 239), 1006, 952);
            ConicSegment.SetVisibility(verticalScrollBar, Visibility.Visible, 809, 842);
        }

        public Visibility GetHorizontalBarVisibility() { if (BufferBase.GetColumnWidth(CoolingProfile.GetColumnAt(PririTra.Script.Dot.GetColumnDefinitions(trackGrid, 60, 60), 1, 33, 50), 443, 426) == new GridLength(0)) return Visibility.Hidden; return Visibility.Visible; }

        public TimelineView()
        {
            InitializeComponent();

            
            var text = new FormattedText(StringDecoder.DecryptString2(920047053), UserSettings.GetCulture(StringDecoder.ResolveCachedString(1265196922), 12, 103), FlowDirection.LeftToRight, new Typeface(StringDecoder.DecodeString(1390533311)), 13, new SolidColorBrush(new Color { A = 255, R = 180, G = 180, B = 180 }));
            
            // The measured dimension is divided by a fixed 36 to get a per-character width.
            charWidth = (ShapeSketch.GetTextDimension(text, 859, 856) / 36);
            // lineHeight is the divisor in OnTrackMouseDown, so it must be set before the mouse
            // handler can run.
            lineHeight = ShapeSketch.GetTextDimension(text, 882, 886);
            
            PathGeometry.AddChildElement(PropertyBag3.GetPanelChildren(viewportCanvas, 869, 876), ruler = new RulerElement(), 1017, 912);
            PathGeometry.AddChildElement(PropertyBag3.GetPanelChildren(rulerCanvas, 436, 445), textList = new ScrollingTextList(), 987, 946);
            
            // The first column of rootGrid starts at zero width, and the vertical bar starts
            // hidden.
            CoolingProfile.GetColumnAt(PririTra.Script.Dot.GetColumnDefinitions(rootGrid, 821, 821), 0, 638, 621).Width = new GridLength(0);
            SetVerticalBarVisibility(Visibility.Hidden);

            XPointComparer.AddScrollHandler(horizontalScrollBar, OnHorizontalScroll, 167, 132);
            XPointComparer.AddScrollHandler(verticalScrollBar, OnVerticalScroll, 497, 466);
                    
            CoolingProfile.AddSizeChangedHandler(trackGrid, OnTrackSizeChanged, 245, 174);
            trackGrid.MouseDown += OnTrackMouseDown;
            textList.SelectionChanged += OnListSelectionChanged;
            horizontalScrollBar.IsVisibleChanged += OnHorizontalBarVisibleChanged;
            verticalScrollBar.IsVisibleChanged += OnVerticalBarVisibleChanged;
            SizeChanged += OnControlSizeChanged;
            MouseWheel += OnMouseWheelScroll;
            // The tooltip text is translated again after each save, so it follows whatever
            // Translate returns at that point.
            DocumentManager.Instance.AddSaved(OnDocumentSaved);
            actionButton.ToolTip = DocumentManager.Instance.Translate(StringDecoder.DecryptString3(871140197));
        }
        /// <summary>
        /// A positive wheel delta pages back and any other delta, including zero, pages forward,
        /// both through OnHorizontalScroll.
        /// </summary>
        private void OnMouseWheelScroll(object sender, MouseWheelEventArgs e) { if (SceneController.GetWheelDelta(e, 744, 677) > 0) OnHorizontalScroll(horizontalScrollBar, new ScrollEventArgs(ScrollEventType.LargeDecrement, 0)); else OnHorizontalScroll(horizontalScrollBar, new ScrollEventArgs(ScrollEventType.LargeIncrement, 0)); }
        private void OnControlSizeChanged(object sender, SizeChangedEventArgs e) { UpdateListSize(); }
        private void OnDocumentSaved(object sender, EventArgs e) { FileUtilities.SetToolTip(actionButton, DocumentManager.Instance.Translate(StringDecoder.DecryptString3(871140197)), 313, 335); }
        private void OnTrackMouseDown(object sender, MouseButtonEventArgs e)
        {
            double row;
            var position = ExportOptions.GetMousePosition(e, trackGrid, 27, 57);

            // The vertical offset is converted to visible rows and then shifted by the scroll
            // offset, e.g. 45 / 15 + 10 = 13; the cast truncates, so a fractional row picks the
            // row it lies in.
            row = MarkerComparer.GetCoordinate(ref position, 987, 1019) / lineHeight + textList.ScrollOffset;
            // Clicking the already selected row raises no event.
            if ((int)row != textList.SelectedIndex)
            {
                // IsMultiSelect is off while SelectedIndex is assigned and is turned back on
                // afterwards.
                textList.IsMultiSelect = false;
                textList.SelectedIndex = (int)row;
                textList.IsMultiSelect = true;
                if (rowClicked != null) rowClicked(this, EventArgs.Empty);
            }
        }
        private void OnTrackSizeChanged(object sender, SizeChangedEventArgs e) { UpdateListSize(); UpdateRuler(); }
        /// <summary>
        /// Width loses the horizontal bar's width when it is visible, e.g. 300 - 17 = 283, and
        /// height loses the vertical bar's height. A negative result is skipped, so the list keeps
        /// its previous size instead.
        /// </summary>
        private void UpdateListSize() { double width; double height; width = DrillToolpath2.GetActualWidth(trackGrid, 38, 39) - (GetHorizontalBarVisibility() == Visibility.Visible ? FaceEditorWindow.GetWidth(horizontalScrollBar, 305, 323) : 0); if (width >= 0) RegistryMeshList.ApplyDimension(textList, width, 340, 281); height = ContentCollection.GetActualHeight(trackGrid, 403, 448) - (GetVerticalBarVisibility() == Visibility.Visible ? ColorPickerDialog.GetHeight(verticalScrollBar, 128, 171) : 0); if (height >= 0) textList.Height = height; UpdateRuler(); }
        private void OnListSelectionChanged(object sender, EventArgs e) { UpdateRuler(); TaggedBinaryStore.SetRangeValue(horizontalScrollBar, textList.ScrollOffset, 350, 341); }
        private void UpdateRuler() {
            int first = textList.ScrollOffset, last = textList.LastVisibleIndex;
            // The ruler's range is rewritten only when either end differs, but Refresh runs on
            // every call.
            if (first != ruler.GetFirstNumber() || last != ruler.GetLastNumber()) { ruler.SetFirstNumber(first); ruler.SetLastNumber(last); }
            XmlPostClient.Refresh(ruler, 263, 366);
        }
        /// <summary>
        /// Vertical scroll events are attached but change nothing.
        /// </summary>
        private void OnVerticalScroll(object sender, ScrollEventArgs e) { }
        /// <summary>
        /// Large steps move by half the visible count using integer division, e.g. VisibleCount 9
        /// moves 4 rows. Event types without a case leave the offset as it is, but the bar value
        /// and ruler are still synced afterwards.
        /// </summary>
        private void OnHorizontalScroll(object sender, ScrollEventArgs e) { switch (PathExtensions.GetScrollEventType(e, 791, 801)) { case ScrollEventType.First: textList.ScrollOffset = 0; break; case ScrollEventType.LargeDecrement: textList.ScrollOffset = textList.ScrollOffset - textList.VisibleCount / 2; break; case ScrollEventType.LargeIncrement: textList.ScrollOffset = textList.ScrollOffset + textList.VisibleCount / 2; break; case ScrollEventType.SmallDecrement: textList.ScrollOffset = textList.ScrollOffset - 1; break; case ScrollEventType.SmallIncrement: textList.ScrollOffset = textList.ScrollOffset + 1; break; case ScrollEventType.ThumbTrack: textList.ScrollOffset = (int)TaggedBinaryStore.GetScrollValue(e, 618, 540); break; } horizontalScrollBar.Value = textList.ScrollOffset; UpdateRuler(); }
        private void OnVerticalBarVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) { UpdateListSize(); }
        private void OnHorizontalBarVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) { UpdateListSize(); }
        /// <summary>
        /// The event is raised only when a handler is attached.
        /// </summary>
        private void OnActionButtonClick(object sender, EventArgs e) { if (actionClicked != null) MillTool.InvokeEvent(actionClicked, this, EventArgs.Empty, 292, 308); }

        /// <summary>
        /// Returns Left when the keys XOR to 54, e.g. 0 and 54, and Height for every other pair.
        /// </summary>
        internal static double GetRectDimension(ref Rect rect, int key1, int key2) { if ((key2 ^ key1) == 54) return rect.Left; return rect.Height; }
        /// <summary>
        /// These helpers ignore both key arguments and pass straight through to the property or
        /// operator.
        /// </summary>
        internal static void SetElementTag(FrameworkElement element, object tag, int key1, int key2) { element.Tag = tag; }
        internal static int GetItemCount(CollectionView view, int key1, int key2) { return view.Count; }
        internal static TimeSpan AddDurations(TimeSpan first, TimeSpan second, int key1, int key2) { return first + second; }
        internal static DateTime GetCreationTime(FileSystemInfo info, int key1, int key2) { return info.CreationTime; }
    }
}
