/*
 * Shows a status line that switches between a sliding animation and a proportional bar, depending
 * on the text assigned to it. Setting Text runs ParseText against the previous text. ParseText
 * reads a count or percentage out of the message, sets Value and Maximum (each of which redraws
 * the bar through UpdateBar) and flips IsRunning. IsRunning then calls UpdateAnimation, which
 * swaps the grid's content between the slide and the bar and starts or stops the timer. The timer
 * moves the slide back and forth, visibility changes start or stop it, and ParseText also sizes
 * the control to fit the text.
 */
namespace Geometry {
    using System;
    using System.Drawing;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Media;
    using System.Windows.Threading;


    /// <summary>
    /// Interaction logic for TickerControl.xaml
    /// </summary>
    public partial class TickerControl : UserControl {
        
        /// <summary>
        /// Set when non-empty text arrives while the slide is stopped and the control is not yet
        /// finished, and cleared only by empty or null text. While it is set, later texts update
        /// the bar or restart the slide instead of setting it again.
        /// </summary>
        private bool isFinished;
        private bool isRunning;
        private DispatcherTimer timer;
        private double maximum;
        private double currentValue;
        /// <summary>
        /// Built by ElementSearch.CloneFromXaml from the Slide and Bar resources. Only one of them
        /// sits in TickerGrid at a time.
        /// </summary>
        private FrameworkElement slide;
        private FrameworkElement bar;
        /// <summary>
        /// True moves the slide right by 5 pixels per tick, false moves it left.
        /// </summary>
        private bool movingForward;
        private bool isReady;

        /// <summary>
        /// Gates the resizing at the end of ParseText. The constructor sets it once the slide and
        /// bar exist.
        /// </summary>
        public bool IsReady
        {
            get
            {
                return this.isReady;
            }
            set
            {
                this.isReady = value;
            }
        }
        
        public bool IsRunning {
            get {
                return this.isRunning;
            }
            // Every assignment, even of the same value, rebuilds the grid content through
            // UpdateAnimation, so a running slide restarts from the left edge.
            set {
                this.isRunning = value;
                this.UpdateAnimation();
            }
        }
        
        public string Text {
            // ParseText must run before TickerText.Text is assigned, because it compares the new
            // text with the old one to decide whether the mode changes.
            set {
                this.ParseText(value);
                this.TickerText.Text = value;
            }
        }
        
        public double Maximum {
            get {
                return this.maximum;
            }
            set {
                this.maximum = value;
                this.UpdateBar();
            }
        }
        
        public double Value {
            set {
                this.currentValue = value;
                this.UpdateBar();
            }
        }
        
        public TickerControl() {
            this.InitializeComponent();
            this.timer = new DispatcherTimer();
            // A tick every 100 ms at 5 pixels per step moves the slide 50 pixels per second.
            this.timer.Interval = new TimeSpan(0, 0, 0, 0, 100);
            this.timer.Tick += new EventHandler(this.OnTimerTick);
            this.slide = ((FrameworkElement)(ElementSearch.CloneFromXaml((UIElement)this.Resources["Slide"])));
            this.bar = ((FrameworkElement)(ElementSearch.CloneFromXaml((UIElement)this.Resources["Bar"])));
            // IsReady is set before UpdateAnimation runs. isRunning is still false here, so the
            // control starts by showing the bar.
            this.IsReady = true;
            this.UpdateAnimation();
        }
        
        private void UpdateAnimation() {
            if (this.isRunning) {
                this.TickerGrid.Children.Clear();
                // The left margin is set to minus the slide's width, so the slide starts just
                // outside the left edge and ClipToBounds hides it.
                this.slide.Margin = new Thickness(-this.slide.ActualWidth, this.slide.Margin.Top, this.slide.Margin.Right, this.slide.Margin.Bottom);
                this.TickerGrid.Children.Add(this.slide);
                this.TickerGrid.ClipToBounds = true;
                this.movingForward = true;
                // The timer starts only when the control is visible. Otherwise OnIsVisibleChanged
                // starts it later.
                if ((this.Visibility == Visibility.Visible)) {
                    this.timer.Start();
                }
            }
            else {
                this.timer.Stop();
                this.TickerGrid.Children.Clear();
                this.TickerGrid.ClipToBounds = false;
                this.TickerGrid.Children.Add(this.bar);
            }
        }
        
        private void OnTimerTick(object sender, EventArgs e) {
            if (this.IsRunning) {
                if (this.movingForward) {
                    this.slide.Margin = new Thickness((this.slide.Margin.Left + 5), this.slide.Margin.Top, this.slide.Margin.Right, this.slide.Margin.Bottom);
                }
                else {
                    this.slide.Margin = new Thickness((this.slide.Margin.Left - 5), this.slide.Margin.Top, this.slide.Margin.Right, this.slide.Margin.Bottom);
                }
                // Forward travel turns around once the slide's left margin passes the control's
                // right edge. Backward travel turns around when the margin equals minus the
                // slide's Width.
                if (this.movingForward) {
                    if ((this.slide.Margin.Left > this.ActualWidth)) {
                        this.movingForward = false;
                    }
                }
                else {
                    if ((this.slide.Margin.Left == -this.slide.Width)) {
                        this.movingForward = true;
                    }
                }
            }
        }
        
        private void UpdateBar() {
            // The bar's width is the fraction Value/Maximum of the grid width. For example, Value
            // 30, Maximum 120 and a 200-pixel grid give 50. A zero or negative value, a value
            // above Maximum, or a non-positive Maximum leave it at 0.
            double width = 0;
            if ((this.currentValue > 0)) {
                if ((this.maximum >= this.currentValue)) {
                    if ((this.maximum > 0)) {
                        width = ((this.currentValue / this.maximum) 
                                    * this.TickerGrid.ActualWidth);
                    }
                }
            }
            this.bar.Width = width;
        }
        
        private void OnIsVisibleChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e) {
            // Passing the current text makes the comparison in ParseText equal, so only the
            // empty-text step and the sizing take effect here.
            this.ParseText(this.TickerText.Text);
            if (((this.IsVisible == true) 
                        && (this.isRunning == true))) {
                this.timer.Start();
            }
            else {
                this.timer.Stop();
            }
        }
        
        private void ParseText(string text) {
            // Empty or null text always means work in progress: it clears the finished state and
            // starts the slide.
            if (((text == null) 
                        || (text.Length == 0))) {
                this.isFinished = false;
                this.IsRunning = true;
            }
            // The mode changes only when the text differs from what is shown.
            if ((text != this.TickerText.Text)) {
                if (this.IsRunning) {
                    this.Value = 0;
                    // While the slide runs, a progress message switches to the bar. With "Progress
                    // = ", the part before it is the done count and the part after it is the
                    // total: the percent sign is removed, the text is cut at the first space, and
                    // the total defaults to 100.
                    if (((text != null) 
                                && text.Contains("Progress = "))) {
                        string[] parts = StringExtensions2.SplitNonEmpty(text, "Progress = ");
                        if ((parts.Length > 1)) {
                            string done = parts[0].Trim();
                            string total = StringExtensions2.TakeBefore(parts[1].Replace("%", "").Trim(), " ");
                            double doneValue = ValueConverter.ToDouble(done, 0);
                            double totalValue = ValueConverter.ToDouble(total, 100);
                            // Value is assigned before Maximum, so the bar is computed once with
                            // the old maximum and again if Maximum changes.
                            this.Value = doneValue;
                            if ((this.Maximum != totalValue)) {
                                this.Maximum = totalValue;
                            }
                            this.IsRunning = false;
                        }
                    }
                    else if (((text != null) 
                                && text.Contains("%"))) {
                        // Scans left from the character before '%', first over spaces and then
                        // over the digits 0–9. For "Done 42%", end is 6, the scan stops at the
                        // space at 4, start becomes 5, and arg is "42". A decimal point stops the
                        // scan, so "12.5%" yields "5".
                        int end = (text.IndexOf('%') - 1);
                        int start = end;
                        while (((start >= 0) 
                                    && (text[start] == ' '))) {
                            start = (start - 1);
                        }
                        while (((start >= 0) 
                                    && ((text[start] >= '0') 
                                    && (text[start] <= '9')))) {
                            start = (start - 1);
                        }
                        start = (start + 1);
                        string arg = text.Substring(start, ((end - start) 
                                        + 1));
                        double percent = ValueConverter.ToDouble(arg, 0);
                        this.Value = percent;
                        if ((this.Maximum != 100)) {
                            this.Maximum = 100;
                        }
                        this.IsRunning = false;
                    }
                }
                else if (this.isFinished) {
                    if (((text != null) 
                                && text.Contains("Progress = "))) {
                        string[] parts = StringExtensions2.SplitNonEmpty(text, "Progress = ");
                        if ((parts.Length > 1)) {
                            string done = parts[0].Trim();
                            string total = StringExtensions2.TakeBefore(parts[1].Replace("%", "").Trim(), " ");
                            double doneValue = ValueConverter.ToDouble(done, 0);
                            double totalValue = ValueConverter.ToDouble(total, 100);
                            this.Value = doneValue;
                            if ((this.Maximum != totalValue)) {
                                this.Maximum = totalValue;
                            }
                        }
                    }
                    else if (((text != null) 
                                && text.Contains("%"))) {
                        int end = (text.IndexOf('%') - 1);
                        int start = end;
                        while (((start >= 0) 
                                    && (text[start] == ' '))) {
                            start = (start - 1);
                        }
                        while (((start >= 0) 
                                    && ((text[start] >= '0') 
                                    && (text[start] <= '9')))) {
                            start = (start - 1);
                        }
                        start = (start + 1);
                        string arg = text.Substring(start, ((end - start) 
                                        + 1));
                        double percent = ValueConverter.ToDouble(arg, 0);
                        this.Value = percent;
                        if ((this.Maximum != 100)) {
                            this.Maximum = 100;
                        }
                    }
                    else {
                        this.IsRunning = true;
                    }
                }
                else if (((text != null) 
                            && (text.Length > 0))) {
                    this.isFinished = true;
                    this.IsRunning = false;
                }
            }
            // Width fits the measured text plus 20 pixels, with a floor of 100 while the slide
            // runs and 200 while the bar is shown. For example, text measured at 150 gives 170
            // while running and 200 otherwise.
            if (this.IsReady) {
                if ((text == null)) {
                    this.Width = 100;
                }
                else {
                    FormattedText formatted = new FormattedText(text, AppPaths.GetCulture(), FlowDirection.LeftToRight, new Typeface(this.TickerText.FontFamily.Source), this.TickerText.FontSize, this.TickerText.Foreground);
                    if (this.IsRunning) {
                        this.Width = Math.Max(100, (formatted.Width + 20));
                    }
                    else {
                        this.Width = Math.Max(200, (formatted.Width + 20));
                    }
                }
            }
            // Height uses the text block's ActualHeight from the last layout pass plus 15, with a
            // minimum of 30.
            this.Height = Math.Max(30, (this.TickerText.ActualHeight + 15));
        }
    }
}
