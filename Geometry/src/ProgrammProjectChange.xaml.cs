/*
 * Shows a progress indicator that runs in one of two modes: a sliding marquee block when no
 * progress is known, or a bar whose width is a fraction of the grid when it is. SetText passes the
 * new label through set_tex, which reads a position and maximum out of the text and switches modes
 * through SetRunning. SetRunning calls set_visible, which swaps the grid's only child and starts
 * or stops the timer. In marquee mode, On_Timer shifts the block's left margin on every tick.
 * SetPosition and SetDuration both resize the bar from the shared act_value and maxvalue.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

namespace Geometry
{
    /// <summary>
    /// Interaction logic for ProgrammProjectChange.xaml
    /// </summary>
    public partial class MarqueeControl : System.Windows.Controls.UserControl
    {
        #region Variable declaration

        /// <summary>
        /// Tracks whether the last text handled by set_tex was empty, so a first non-empty text can
        /// leave marquee mode.
        /// </summary>
        private bool has_text;
        /// <summary>
        /// True means marquee mode (FEl_prog plus the timer); false means the bar (FEl_prog_text)
        /// is shown.
        /// </summary>
        private bool running;
        private DispatcherTimer myDispatcherTimer;
        private double maxvalue;
        private double act_value;
        private double tex_margin_left;
        private FrameworkElement FEl_prog;
        private FrameworkElement FEl_prog_text;
        /// <summary>
        /// Direction of the marquee slide, flipped by On_Timer at either end of its travel.
        /// </summary>
        private bool move_right;
        private bool ready;

        #endregion

        /// <summary>
        /// Runs once, before the first instance is built, so StringDecoder is set up before set_tex
        /// calls it.
        /// </summary>
        [System.Security.SecuritySafeCritical]
        static MarqueeControl()
        {
            StringDecoder.Initialize();
        }

        public bool GetRunning()
        {
            return this.running;
        }

        /// <summary>
        /// The mode flag changes first, because set_visible reads it to pick which element to show.
        /// </summary>
        public void SetRunning(bool running_)
        {
            this.running = running_;
            this.set_visible();
        }

        public bool Ready
        {
            get
            {
                return this.ready;
            }
            set
            {
                this.ready = value;
            }
        }

        /// <summary>
        /// set_tex runs before the label is assigned, so inside it LabelBlock.Text still holds the
        /// old text to compare against.
        /// </summary>
        public void SetText(string text_)
        {
            this.set_tex(text_);
            this.LabelBlock.Text = text_;
        }

        public double GetDuration()
        {
            return this.maxvalue;
        }

        public void SetDuration(double maxvalue_)
        {
            this.maxvalue = maxvalue_;
            this.set_progress_length();
        }

        public void SetPosition(double actvalue_)
        {
            this.act_value = actvalue_;
            this.set_progress_length();
        }

        #region Initialize

        public MarqueeControl()
        {
            InitializeComponent();

            // Ticks every 100 ms; at 5 px per tick the marquee moves 50 px per second.
            myDispatcherTimer = new DispatcherTimer();
            int Miliseconds=100;
            myDispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, Miliseconds);
            myDispatcherTimer.Tick += new EventHandler(On_Timer);

            //create reference for all controls
            FEl_prog = (FrameworkElement)CanvasHelper.CloneElement((UIElement)this.Resources["rotate_circle"]);
            // Both elements are clones of the resources, so changing their margins and widths
            // leaves the shared resources untouched.
            FEl_prog_text = (FrameworkElement)CanvasHelper.CloneElement((UIElement)this.Resources["rotate_circle_text"]);

            tex_margin_left = FEl_prog_text.Margin.Left;

            // Ready must be true here, since set_tex resizes the control only while Ready is set.
            this.Ready = true;

            this.set_visible();
        }

        #endregion

        #region private functions

        /// <summary>
        /// Starts the block at a left margin of minus its own width, so it slides in from the left
        /// edge. ClipToBounds hides it outside the grid. The timer starts only if the control is
        /// visible.
        /// </summary>
        private void set_visible()
        {
            if (this.running)
            {
                this.ContentGrid.Children.Clear();
                Thickness margin = FEl_prog.Margin;
                FEl_prog.Margin = new Thickness(-FEl_prog.ActualWidth, margin.Top, margin.Left, margin.Bottom);
                this.ContentGrid.Children.Add(FEl_prog);
                this.ContentGrid.ClipToBounds = true;
                this.move_right = true;
                if (this.Visibility == Visibility.Visible)
                    myDispatcherTimer.Start();
            }
            else
            {
                // Stopping the timer first keeps On_Timer from moving a block that is no longer in
                // the grid.
                myDispatcherTimer.Stop();
                this.ContentGrid.Children.Clear();
                this.ContentGrid.ClipToBounds = false;
                this.ContentGrid.Children.Add(FEl_prog_text);
            }
        }

        /// <summary>
        /// Each tick moves the block 5 px. The direction flips once the left margin passes the
        /// control's width. It flips back when the margin equals minus the block's width, which is
        /// an exact comparison.
        /// </summary>
        private void On_Timer(Object myObject, EventArgs myEventArgs)
        {
            if (!this.GetRunning())
                return;

            Thickness margin = FEl_prog.Margin;
            if (this.move_right)
                FEl_prog.Margin = new Thickness(margin.Left + 5d, margin.Top, margin.Left, margin.Bottom);
            else
                FEl_prog.Margin = new Thickness(margin.Left - 5d, margin.Top, margin.Left, margin.Bottom);

            if (this.move_right)
            {
                if (FEl_prog.Margin.Left > this.ActualWidth)
                    this.move_right = false;
            }
            else
            {
                if (FEl_prog.Margin.Left == -FEl_prog.Width)
                    this.move_right = true;
            }
        }

        /// <summary>
        /// The width is act_value / maxvalue times the grid width. For example, 30 of 120 on a 200
        /// px grid gives 50 px. It is zero when act_value is 0 or less, when act_value is above
        /// maxvalue, or when maxvalue is not positive.
        /// </summary>
        private void set_progress_length()
        {
            double width = 0d;
            if (act_value > 0d)
            {
                if (maxvalue >= act_value)
                {
                    if (maxvalue > 0d)
                    {
                        //calculate how long prog bar shoud be
                        width = act_value / maxvalue * this.ContentGrid.ActualWidth;
                    }
                }
            }
            this.FEl_prog_text.Width = width;
        }

        /// <summary>
        /// Reapplies the current label and runs the timer only while the control is both visible
        /// and in marquee mode.
        /// </summary>
        private void on_DependencyPropertyChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            this.set_tex(this.LabelBlock.Text);

            if (this.IsVisible && this.running)
            {
                myDispatcherTimer.Start();
            }
            else
            {
                myDispatcherTimer.Stop();
            }
        }

        //reads the progress out of the text and sizes the control
        private void set_tex(String text_)
        {
            // Empty or null text always switches to marquee mode. Processing then continues below.
            if (text_ == null || text_.Length == 0)
            {
                this.has_text = false;
                this.SetRunning(true);
            }

            if (this.LabelBlock.Text != text_)
            {
                // In marquee mode, a text that carries progress resets the position to 0, sets
                // position and maximum, and then leaves marquee mode.
                if (this.GetRunning())
                {
                    this.SetPosition(0d);
                    if (text_ != null && text_.Contains(StringDecoder.Decrypt(957506246)))
                    {
                        // The part before the separator is the position, with 0 as the fallback.
                        // The part after it, cleaned up, is the maximum, with 100 as the fallback.
                        String[] splitted = PathHelper2.Split(text_, StringDecoder.DecodeString5(1434660494));
                        if (splitted.Length > 1)
                        {
                            String pos_text = splitted[0].Trim();
                            String max_text = PathHelper2.Strip(splitted[1].Replace(StringDecoder.DecodeString(540082038), StringDecoder.ResolveString(1017064632)).Trim(), StringDecoder.DecodeString(540082069));
                            double pos = ValueConverter2.ToDouble(pos_text, 0d);
                            double max = ValueConverter2.ToDouble(max_text, 100d);
                            this.SetPosition(pos);
                            if (this.GetDuration() != max)
                                this.SetDuration(max);
                            this.SetRunning(false);
                        }
                    }
                    else if (text_ != null && text_.Contains(StringDecoder.DecodeString5(1434660358)))
                    {
                        // Scans left from the character before '%', skipping spaces and then ASCII
                        // digits. For "45%", end is 1 and start ends at 0, so "45" is parsed. Only
                        // the digits 0 to 9 are collected.
                        int end = text_.IndexOf('%') - 1;
                        int start = end;
                        while (start >= 0 && text_[start] == ' ')
                            start--;
                        while (start >= 0 && text_[start] >= '0' && text_[start] <= '9')
                            start--;
                        start++;
                        double percent = ValueConverter2.ToDouble(text_.Substring(start, end - start + 1), 0d);
                        this.SetPosition(percent);
                        // A percentage always uses 100 as the maximum. SetDuration is called only
                        // when the value changes, which avoids a redundant resize.
                        if (this.GetDuration() != 100d)
                            this.SetDuration(100d);
                        this.SetRunning(false);
                    }
                }
                else if (!this.has_text)
                {
                    // This runs only when the mode is already the bar and has_text is false; the
                    // first non-empty text sets has_text and keeps bar mode.
                    if (text_.Length > 0)
                    {
                        this.has_text = true;
                        this.SetRunning(false);
                    }
                }
                else if (text_ != null && text_.Contains(StringDecoder.DecodeString3(1540053266)))
                {
                    // The same position and maximum parsing as above, but the mode is left
                    // unchanged because the bar is already shown.
                    String[] splitted = PathHelper2.Split(text_, StringDecoder.ResolveString(1017064554));
                    if (splitted.Length > 1)
                    {
                        String pos_text = splitted[0].Trim();
                        String max_text = PathHelper2.Strip(splitted[1].Replace(StringDecoder.Decrypt(957506115), StringDecoder.DecodeString2(1906432652)).Trim(), StringDecoder.Decrypt(957506067));
                        double pos = ValueConverter2.ToDouble(pos_text, 0d);
                        double max = ValueConverter2.ToDouble(max_text, 100d);
                        this.SetPosition(pos);
                        if (this.GetDuration() != max)
                            this.SetDuration(max);
                    }
                }
                else if (text_ != null && text_.Contains(StringDecoder.DecodeString6(224054104)))
                {
                    int end = text_.IndexOf('%') - 1;
                    int start = end;
                    while (start >= 0 && text_[start] == ' ')
                        start--;
                    while (start >= 0 && text_[start] >= '0' && text_[start] <= '9')
                        start--;
                    start++;
                    double percent = ValueConverter2.ToDouble(text_.Substring(start, end - start + 1), 0d);
                    this.SetPosition(percent);
                    if (this.GetDuration() != 100d)
                        this.SetDuration(100d);
                }
                else
                {
                    // Text that carries no recognised progress sends the control back to marquee
                    // mode.
                    this.SetRunning(true);
                }
            }

            // Measures the text with the label's font so the control is 20 px wider than the text.
            // The minimum is 100 px in marquee mode and 200 px with the bar. Null text gives 100
            // px.
            if (this.Ready)
            {
                if (text_ != null)
                {
                    FormattedText formatted = new FormattedText(text_, AppInfo.GetCulture(), FlowDirection.LeftToRight, new Typeface(this.LabelBlock.FontFamily.Source), this.LabelBlock.FontSize, this.LabelBlock.Foreground);
                    if (this.GetRunning())
                        this.Width = Math.Max(100d, formatted.Width + 20d);
                    else
                        this.Width = Math.Max(200d, formatted.Width + 20d);
                }
                else
                {
                    this.Width = 100d;
                }
            }
            // Height is applied whether or not Ready is set, at least 30 px or the label height
            // plus 15.
            this.Height = Math.Max(30d, this.LabelBlock.ActualHeight + 15d);
        }

        #endregion
    }
}
