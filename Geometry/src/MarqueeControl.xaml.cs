/*
 * Shows either a scrolling marquee or a progress bar, chosen from the text passed to SetText.
 * setMessage inspects the new text, reads done and total figures through applyRatio or
 * applyPercent, and switches modes with SetIsScrolling. respondToTimer swaps which of the two
 * resource elements, part1 or part2, sits in ContentGrid. While scrolling, a 100 ms
 * DispatcherTimer slides part1 back and forth, and the progress figures kept in _MaxProgress and
 * _Progress set part2's width through computeSize.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace Geometry
{
    /// <summary>
    /// Interaction logic for MarqueeControl.xaml
    /// </summary>
    public partial class MarqueeControl : UserControl
    {
        /// <summary>
        /// Set once a non-empty message keeps the control in progress mode; an empty message clears
        /// it.
        /// </summary>
        private bool hasMessage;
        private bool isActive = false;
        private DispatcherTimer timer;
        private double _Progress;
        private double _MaxProgress;
        private double spacing;
        private FrameworkElement part1;

        private FrameworkElement part2;

        /// <summary>
        /// Direction of the marquee bounce; reset to forward each time scrolling starts.
        /// </summary>
        private bool movingForward;
        private bool isReady;

        public MarqueeControl()
        {
            InitializeComponent();

            timer = new DispatcherTimer();
            timer.Interval = new TimeSpan(0,0,0,0,100);
            timer.Tick += Timer_Tick;
            // Both parts come from the control's resources, so the same two instances are moved in
            // and out of ContentGrid rather than recreated.
            part1 = (FrameworkElement)ElementCast.Cast((UIElement)Resources["part1"]);
            part2 = (FrameworkElement)ElementCast.Cast((UIElement)Resources["part2"]);
            spacing = part2.Margin.Left;

            IsReady = true;
            // isActive starts false, so this call leaves the control in progress mode with part2
            // shown.
            respondToTimer();
        }

        public bool GetIsScrolling()
        {
            return isActive;
        }

        /// <summary>
        /// Rebuilds the grid on every call, so passing true again restarts the marquee from off the
        /// left edge even if it was already scrolling.
        /// </summary>
        public void SetIsScrolling(bool value)
        {
            isActive = value;
            respondToTimer();
        }

        public bool IsReady
        {
            get { return isReady; }
            set { isReady = value; }
        }

        /// <summary>
        /// setMessage runs before the label is updated, so its comparison with LabelBlock.Text sees
        /// the old text; reversing these two lines would stop the change branch from ever running.
        /// </summary>
        public void SetText(string value)
        {
            setMessage(value);
            LabelBlock.Text = value;
        }

        public double ReadValue()
        {
            return this._Progress;
        }

        public void ApplyValue(double value)
        {
            this._Progress = value;
            computeSize();
        }

        public void ApplyMaximum(double value)
        {
            this._MaxProgress = value;
            computeSize();
        }

        /// <summary>
        /// Width is done/total of the grid width, with _MaxProgress holding done and _Progress
        /// holding total; for example 30 and 120 on a 200-wide grid give 50. If done exceeds total,
        /// or either value is zero or below, the width is 0.
        /// </summary>
        void computeSize()
        {
            double w=0;

            if (_MaxProgress > 0)
                if (this._Progress >= this._MaxProgress)
                    if (this._Progress > 0)
                        w = this._MaxProgress / this._Progress * ContentGrid.ActualWidth;

            part2.Width = w;
        }

        void respondToTimer()
        {
            if (isActive)
            {
                ContentGrid.Children.Clear();
                var thickness = part1.Margin;
                // Places part1 one width left of the grid so it enters from off-screen, and the
                // clipping below hides it until it slides in.
                part1.Margin = new Thickness(-part1.ActualWidth, thickness.Top, thickness.Right, thickness.Bottom);
                ContentGrid.Children.Add(part1);
                ContentGrid.ClipToBounds = true;
                movingForward = true;

                // If the control is not visible, the timer stays stopped until OnIsRunningChanged
                // finds it visible and active.
                if (Visibility == Visibility.Visible)
                    timer.Start();
                return;
            }

            timer.Stop();
            ContentGrid.Children.Clear();
            ContentGrid.ClipToBounds = false;
            ContentGrid.Children.Add(part2);
        }

		/// <summary>
		/// Moves part1 5 units per 100 ms tick, or 50 units a second. It turns back once its left
		/// edge passes the control's right edge, and turns forward again once it is a full
		/// part1.Width off the left.
		/// </summary>
		private void Timer_Tick(object sender, EventArgs e) 
		{ 
            if (!GetIsScrolling())
                return;

            var thickness = part1.Margin;
            if (movingForward)
                part1.Margin = new Thickness(thickness.Left + 5, thickness.Top, thickness.Right, thickness.Bottom);
            else
                part1.Margin = new Thickness(thickness.Left - 5, thickness.Top, thickness.Right, thickness.Bottom);

            if (movingForward)
            {
                if (part1.Margin.Left > ActualWidth)
                    movingForward = false;
            }
            else if (part1.Margin.Left <= -part1.Width)
                movingForward = true;
		} 

		private void OnIsRunningChanged(object sender, DependencyPropertyChangedEventArgs e) 
		{ 
            // Passing the current label text leaves the change-detection block in setMessage idle,
            // so this call only recomputes Width and Height.
            setMessage(LabelBlock.Text);

            if (IsVisible && isActive)
            {
                timer.Start();
            }
            else
            {
                timer.Stop();
            }
		} 

        private void setMessage(string message)
		{
            // Null or empty text switches to marquee mode, which also means the later Length check
            // never sees null.
            if (string.IsNullOrEmpty(message))
            {
                hasMessage = false;
                SetIsScrolling(true);
            }

            if (LabelBlock.Text != message)
            {
                // While scrolling, progress is reset to zero first, and a parsed ratio or percent
                // switches to the bar view.
                if (GetIsScrolling())
                {
                    ApplyMaximum(0);

                    if (message != null && message.Contains(""))
                    {
                        string[] parts = Converter.Split(message, "");
                        if (parts.Length > 1)
                        {
                            applyRatio(parts, "", "", "");
                            SetIsScrolling(false);
                        }
                    }
                    else if (message != null && message.Contains(""))
                    {
                        applyPercent(message);
                        SetIsScrolling(false);
                    }
                }
                else if (!hasMessage)
                {
                    // The first non-empty text seen in progress mode is recorded and keeps the
                    // progress view.
                    if (message.Length > 0)
                    {
                        hasMessage = true;
                        SetIsScrolling(false);
                    }
                }
                else if (message != null && message.Contains(""))
                {
                    string[] parts = Converter.Split(message, "");
                    if (parts.Length > 1)
                        applyRatio(parts, "", "", "");
                }
                else if (message != null && message.Contains(""))
                {
                    applyPercent(message);
                }
                else
                {
                    // Text that matches neither parsing branch falls back to the marquee.
                    SetIsScrolling(true);
                }
            }

            // Auto-sizes only while IsReady. For example, text measuring 150 wide gives a width of
            // 170 when scrolling and 200 in progress mode.
            if (IsReady)
            {
                if (message == null)
                    Width = 100;
                else
                {
                    var ft = new FormattedText(message, System.Globalization.CultureInfo.CurrentCulture,System.Windows.FlowDirection.LeftToRight, new Typeface(LabelBlock.FontFamily.Source), LabelBlock.FontSize, LabelBlock.Foreground);

                    if (GetIsScrolling())
                        Width = Math.Max(100, ft.Width+20);
                    else
                        Width = Math.Max(200, ft.Width + 20);
                }
            }

		    // ActualHeight comes from the last layout pass, so after a text or font change the
		    // height can lag by one update.
		    Height=Math.Max(30, LabelBlock.ActualHeight+15);
		}

        /// <summary>
        /// oldValue is replaced by newValue and trimChars are stripped from the total part before
        /// parsing. done goes to ApplyMaximum and total to ApplyValue, so computeSize draws
        /// done/total.
        /// </summary>
        private void applyRatio(string[] parts, string oldValue, string newValue, string trimChars)
        {
            string first = parts[0].Trim();
            string second = Converter.Strip(parts[1].Replace(oldValue, newValue).Trim(), trimChars);
            double done = NumberParser.ToDouble(first, 0);
            double total = NumberParser.ToDouble(second, 100);

            ApplyMaximum(done);
            // Skipping an unchanged total avoids a second computeSize; the call inside
            // ApplyMaximum has already used it.
            if (ReadValue() != total)
                ApplyValue(total);
        }

        private void applyPercent(string message)
        {
            // Scans left from the character before '%', skipping spaces and then a run of digits.
            // For "42%", end is 1, start ends at 0, and "42" is parsed; only the digit run is
            // taken, so "12.5%" yields "5".
            int end = message.IndexOf('%') - 1;
            int start = end;

            while (start >= 0 && message[start] == ' ')
                start--;
            while (start >= 0 && message[start] >= '0' && message[start] <= '9')
                start--;
            start++;

            double done = NumberParser.ToDouble(message.Substring(start, end - start + 1), 0);
            ApplyMaximum(done);
            // The total is fixed at 100, so the bar shows the percentage as a share of the grid
            // width.
            if (ReadValue() != 100)
                ApplyValue(100);
        }
    }
}
