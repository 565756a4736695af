/*
 * A split view that scrolls a line-based ScrollModel shown in a canvas, with a RulerElement in a
 * top canvas tracking the visible line range. Mouse wheel, the top scroll bar and mouse clicks all
 * change the model's first or selected line. After such changes the ruler is resynced and the
 * scroll bar value is set back from the model. Size and visibility changes resize the model to the
 * grid's space minus any visible scroll bars. Line selections and action-button clicks are passed
 * on to subscribers through two private event delegates.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Geometry
{
    public partial class SplitScrollView
    {
        /// <summary>
        /// Placed in the top canvas; it gets the model's first and last line whenever UpdateRuler
        /// runs.
        /// </summary>
        private RulerElement ruler;
        /// <summary>
        /// Holds the first, last, visible and selected line, which the handlers treat as the scroll
        /// state.
        /// </summary>
        private ScrollModel scrollModel;
        private double extentUnit;
        /// <summary>
        /// Height of one line of the sample text, used to turn a mouse Y position into a line
        /// index.
        /// </summary>
        private double lineHeight;
        /// <summary>
        /// Raised only when a click moves the selection to a different line; it stays null until a
        /// subscriber is added.
        /// </summary>
        private EventHandler selectedLineChanged;
        private EventHandler actionButtonClicked;

        public Visibility BottomPaneVisibility
        {
            // Reports Hidden only when row 1 has a height of exactly zero, so it never returns
            // Collapsed.
            get
            {
                if (this.splitGrid.RowDefinitions[1].Height == new GridLength(0))
                    return Visibility.Hidden;
                else return Visibility.Visible;
            }
            set
            {
                // Any value other than Visible, Collapsed included, takes the hiding branch.
                if (value == Visibility.Visible)
                {
                    this.splitGrid.RowDefinitions[1].Height = GridLength.Auto;
                    this.bottomScrollBar.Visibility = Visibility.Visible;
                }
                else
                {
                    this.splitGrid.RowDefinitions[1].Height = new GridLength(0);
                    this.bottomScrollBar.Visibility = Visibility.Hidden;
                }
            }
        }

        public Visibility TopPaneVisibility
        {
            get
            {
                // Read-only and based on column 1's width; UpdateLayoutSizes uses it to decide
                // whether to subtract the top scroll bar's width.
                if (this.splitGrid.ColumnDefinitions[1].Width == new GridLength(0))
                    return Visibility.Hidden;
                else return Visibility.Visible;
            }
        }

        public SplitScrollView()
        {
            this.InitializeComponent();
            string text = StringDecoder.DecodeString(1266591266);
            FormattedText formattedText = new FormattedText(text, ArcShape3.GetCulture(StringDecoder.DecodeString5(1122166719), 720, 765), FlowDirection.LeftToRight, new Typeface(StringDecoder.ResolveString(1296866822)), 13, new SolidColorBrush(Color.FromArgb(255, 180, 180, 180)));
            this.extentUnit = MainWindow.MeasureExtent(formattedText, 673, 747) / 36d;
            // The height of the 13-point sample line becomes the line pitch for hit-testing
            // clicks.
            this.lineHeight = formattedText.Height;
            this.ruler = new RulerElement();
            this.topCanvas.Children.Add(this.ruler);
            this.scrollModel = new ScrollModel();
            this.contentCanvas.Children.Add(this.scrollModel);
            // Collapses the root grid's first column so the view starts without it.
            this.rootGrid.ColumnDefinitions[0].Width = new GridLength(0);
            // Uses the property setter so row 1 and the bottom scroll bar are hidden together.
            this.BottomPaneVisibility = Visibility.Hidden;
            this.topScrollBar.Scroll += new ScrollEventHandler(this.HandleTopScroll);
            this.bottomScrollBar.Scroll += new ScrollEventHandler(this.HandleBottomScroll);
            ToolpathMesh.AddSizeChangedHandler(this.splitGrid, new SizeChangedEventHandler(this.HandleSplitGridSizeChanged), 772, 880);
            this.splitGrid.MouseDown += new MouseButtonEventHandler(this.HandleSplitGridMouseDown);
            // Model scroll changes come back through HandleScrollModelChanged, which keeps the
            // ruler and top scroll bar in step.
            this.scrollModel.AddScrollChanged(new EventHandler(this.HandleScrollModelChanged));
            this.topScrollBar.IsVisibleChanged += new DependencyPropertyChangedEventHandler(this.HandleTopScrollBarVisibleChanged);
            this.bottomScrollBar.IsVisibleChanged += new DependencyPropertyChangedEventHandler(this.HandleBottomScrollBarVisibleChanged);
            this.SizeChanged += new SizeChangedEventHandler(this.HandleSizeChanged);
            this.MouseWheel += new MouseWheelEventHandler(this.HandleMouseWheel);
            Localizer.ResourceLookup.AddLanguageChanged(new EventHandler(this.HandleLanguageChanged));
            this.actionButton.ToolTip = Localizer.ResourceLookup.GetText(StringDecoder.Decode(1825513644));
        }

        private void HandleMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Wheel-up (positive delta) acts as a large decrement on the top bar, so each notch
            // moves by half a page instead of by the delta's size.
            if (e.Delta > 0)
            {
                this.HandleTopScroll(this.topScrollBar, new ScrollEventArgs(ScrollEventType.LargeDecrement, 0));
            }
            else
            {
                this.HandleTopScroll(this.topScrollBar, new ScrollEventArgs(ScrollEventType.LargeIncrement, 0));
            }
        }

        private void HandleSizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.UpdateLayoutSizes();
        }

        private void HandleLanguageChanged(object sender, EventArgs e)
        {
            this.actionButton.ToolTip = Localizer.ResourceLookup.GetText(StringDecoder.Decode(1825513644));
        }

        private void HandleSplitGridMouseDown(object sender, MouseButtonEventArgs e)
        {
            double line = e.GetPosition(this.splitGrid).Y / this.lineHeight + this.scrollModel.GetFirstLine();

            // Clicking the line that is already selected changes nothing and raises no event.
            if ((int)line != this.scrollModel.GetSelectedLine())
            {
                this.scrollModel.SetRedrawEnabled(false);
                this.scrollModel.SetSelectedLine((int)line);
                this.scrollModel.SetRedrawEnabled(true);
                this.selectedLineChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private void HandleSplitGridSizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.UpdateLayoutSizes();
            this.UpdateRuler();
        }

        private void UpdateLayoutSizes()
        {
            // Example: a 300-wide grid with a 17-wide top scroll bar showing leaves 283 for the
            // model.
            double width = ColorSchemeUpdater.GetElementSize(this.splitGrid, 14, 94) - (this.TopPaneVisibility == Visibility.Visible ? ModelView.GetWidth(this.topScrollBar, 170, 169) : 0);
            // A negative result is skipped, so the model keeps its previous width instead of
            // getting an invalid one.
            if (width >= 0) this.scrollModel.Width = width;

            // Same rule for height: the bottom bar's size is subtracted only while the bottom pane
            // is visible.
            double height = ModelGroup.GetActualHeight(this.splitGrid, 660, 753) - (this.BottomPaneVisibility == Visibility.Visible ? ColorSchemeUpdater.GetElementSize(this.bottomScrollBar, 793, 840) : 0);
            if (height >= 0) this.scrollModel.Height = height;

            this.UpdateRuler();
        }

        private void HandleScrollModelChanged(object sender, EventArgs e)
        {
            this.UpdateRuler();
            this.topScrollBar.Value = this.scrollModel.GetFirstLine();
        }

        private void UpdateRuler()
        {
            int firstLine = this.scrollModel.GetFirstLine(), lastLine = this.scrollModel.GetLastLine();
            // The range is pushed to the ruler only when it differs, but the refresh below runs on
            // every call.
            if (firstLine != this.ruler.GetFirstLine() || lastLine != this.ruler.GetLastLine())
            {
                this.ruler.SetFirstLine(firstLine);
                this.ruler.SetLastLine(lastLine);
            }
            SectionParser.RefreshVisual(this.ruler, 236, 160);
        }

        private void HandleBottomScroll(object sender, ScrollEventArgs e)
        {
        }

        private void HandleTopScroll(object sender, ScrollEventArgs e)
        {
            switch (e.ScrollEventType)
            {
                case ScrollEventType.First:
                    this.scrollModel.SetFirstLine(0);
                    break;
                case ScrollEventType.Last:
                    break;
                case ScrollEventType.SmallDecrement:
                    this.scrollModel.SetFirstLine(this.scrollModel.GetFirstLine() - 1);
                    break;
                case ScrollEventType.SmallIncrement:
                    this.scrollModel.SetFirstLine(this.scrollModel.GetFirstLine() + 1);
                    break;
                case ScrollEventType.LargeDecrement:
                    // Integer division gives half a page, rounded down: 20 visible lines move 10,
                    // and 7 move 3.
                    this.scrollModel.SetFirstLine(this.scrollModel.GetFirstLine() - this.scrollModel.GetVisibleLines() / 2);
                    break;
                case ScrollEventType.LargeIncrement:
                    this.scrollModel.SetFirstLine(this.scrollModel.GetFirstLine() + this.scrollModel.GetVisibleLines() / 2);
                    break;
                case ScrollEventType.ThumbPosition:
                    break;
                case ScrollEventType.ThumbTrack:
                    // Dragging the thumb jumps the model straight to the dragged value, truncated
                    // to a whole line.
                    this.scrollModel.SetFirstLine((int)e.NewValue);
                    break;
                default:
                    break;
            };
            // Runs after every event type, so the bar shows whatever first line the model reports,
            // even for cases that did nothing.
            this.topScrollBar.Value = this.scrollModel.GetFirstLine();
            this.UpdateRuler();
        }

        private void HandleBottomScrollBarVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            this.UpdateLayoutSizes();
        }

        private void HandleTopScrollBarVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            this.UpdateLayoutSizes();
        }

        private void HandleActionButtonClick(object sender, EventArgs e)
        {
            this.actionButtonClicked?.Invoke(this, EventArgs.Empty);
        }

        internal static void ScaleMatrix3D(ref Matrix3D matrix, Vector3D scale, int key, int check)
        {
            while ((check ^ key) != 12)
            {
            }
            // Scales the matrix in place; ref makes the caller's struct take the change.
            matrix.Scale(scale);
        }

        internal static void SetBuilderCapacity(StringBuilder builder, int capacity, int key, int check)
        {
            while ((check ^ key) != 44)
            {
            }
            // Sets the builder's capacity to the requested value.
            builder.Capacity = capacity;
        }
    }
}
