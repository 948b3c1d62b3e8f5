/*
 * A custom-painted WinForms progress bar that keeps its position as a double rather than the base
 * integer Value. In determinate mode, IncrementTo, IncrementBy and Reset clamp the position to
 * Minimum..Maximum and repaint at once through CreateGraphics. In indeterminate mode,
 * ToggleInfiniteScroll(true) starts a 25 ms timer whose ticks speed the fill across the bar, then
 * switch to a reversed phase that paints in BackColor and so erases it. Stopping the mode, or
 * disposing the control, stops and disposes that timer.
 */
using System;
using System.Drawing;
using System.Timers;
using System.Windows.Forms;
using Timer = System.Timers.Timer;
namespace IxreLio.Common.Links.Updating
{
    public class JalmeRiaProgressBar : ProgressBar
    {
        /// <summary>
        /// Created by StartInfiniteScroll; its Elapsed handler runs on a thread-pool thread because
        /// no SynchronizingObject is set.
        /// </summary>
        private Timer InfiniteTimer;

        private JalmeRiaColor CurrentColor;
        /// <summary>
        /// Starting step and floor for the indeterminate step size, in the same units as
        /// DoubleValue.
        /// </summary>
        private const double MinimumInfiniteScrollIncrement = 0.3;

        private bool IsInfiniteScroll;
        internal bool InfiniteScrollIsReversed { get; private set; }
        public double InfiniteScrollIncrement { get; private set; } = MinimumInfiniteScrollIncrement;
        public double DoubleValue { get; private set; }
        /// <summary>
        /// Fraction completed relative to the Maximum property.
        /// </summary>
        public double PercentDone => DoubleValue / Maximum;



        /// <summary>
        /// Initialize progress bar
        /// </summary>
        public JalmeRiaProgressBar() : base()
        {
            SetStyle(ControlStyles.UserPaint, true);
        }




        /// <summary>
        /// The null-conditional calls let this run even if scrolling never started, as
        /// Dispose(bool) relies on.
        /// </summary>
        private void StopInfiniteScroll()
        {
            InfiniteTimer?.Stop();
            InfiniteTimer?.Dispose();
            IsInfiniteScroll = InfiniteScrollIsReversed = false;
        }


        private void StartInfiniteScroll()
        {
            // Returns before creating a timer that would try to paint a disposed control.
            if (IsDisposed) { return; }
            Visible = true;
            InfiniteScrollIncrement = MinimumInfiniteScrollIncrement;
            IsInfiniteScroll = true;
            InfiniteTimer = new Timer()
            {
                Interval = 25
            };
            InfiniteTimer.Elapsed += InfiniteTimer_Tick;
            InfiniteTimer.Start();
            // Fixes the range at 0..100, so one sweep covers 100 units whatever range was set
            // earlier.
            Minimum = 0;
            Maximum = 100;
            DoubleValue = 0;
        }

        /// <summary>
        /// Each tick grows the step by 10% going forward, or shrinks it by 11% in reverse with a
        /// floor of 0.3: 0.3, 0.33, 0.363 and so on. The large step reached at the end of a forward
        /// sweep carries into the reversed sweep, which then slows back toward 0.3.
        /// </summary>
        private void InfiniteTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                DoubleValue += InfiniteScrollIncrement;
                double multiplier = InfiniteScrollIsReversed ? 0.89 : 1.10;
                InfiniteScrollIncrement *= multiplier;
                if (InfiniteScrollIncrement < MinimumInfiniteScrollIncrement)
                {
                    InfiniteScrollIncrement = MinimumInfiniteScrollIncrement;
                }
                // Past the end, the sweep restarts from 0 and flips direction, and the step is
                // reset to 0.3 only when a reversed sweep ends.
                if (DoubleValue > Maximum)
                {
                    if (InfiniteScrollIsReversed)
                    {
                        InfiniteScrollIncrement = MinimumInfiniteScrollIncrement;
                    }
                    InfiniteScrollIsReversed = !InfiniteScrollIsReversed;
                    DoubleValue = 0;
                }
                using (Graphics g = CreateGraphics()) OnPaint(new PaintEventArgs(g, ClientRectangle));
            }
            catch
            {
                //likely ui wrongly disposed
            }
        }


        /// <summary>
        /// Increments the bar to the specified value with a max value other than 100 (need to this way due to windows painting the bar)
        /// </summary>
        /// <param name="value">the value</param>
        /// <param name="max">new max of the bar</param>
        public void IncrementTo(double value, int max)
        {
            // Maximum is set first so the clamp in IncrementTo(double) uses the new limit.
            Maximum = max;
            IncrementTo(value);
        }

        /// <summary>
        /// Increments the bar to the specified value.
        /// </summary>
        /// <param name="value">the value</param>
        public void IncrementTo(double value)
        {
            if (value >= Maximum)
            {
                DoubleValue = Maximum;
            }
            else if (value <= Minimum)
            {
                DoubleValue = Minimum;
            }
            else
            {
                DoubleValue = value;
            }
            using (Graphics g = CreateGraphics()) OnPaint(new PaintEventArgs(g, ClientRectangle));
        }

        /// <summary>
        /// Increments the bar by the specified step.
        /// </summary>
        /// <param name="step"></param>
        public void IncrementBy(double step)
        {
            if (DoubleValue + step >= Maximum)
            {
                DoubleValue = Maximum;
            }
            else if (DoubleValue + step <= Minimum)
            {
                DoubleValue = Minimum;
            }
            else
            {
                DoubleValue += step;
            }
            using (Graphics g = CreateGraphics()) OnPaint(new PaintEventArgs(g, ClientRectangle));
        }

        /// <summary>
        /// Increments the bar by the specified value.
        /// </summary>
        public void Increment(int value)
        {
            // Goes through IncrementBy, so the same clamping applies.
            IncrementBy(value);
        }


        public void Reset(int minimum, int maximum)
        {
            Minimum = minimum;
            Maximum = maximum;
            DoubleValue = 0;
            using (Graphics g = CreateGraphics()) OnPaint(new PaintEventArgs(g, ClientRectangle));
        }

        public void ChangeBarColor(JalmeRiaColor c)
        {
            CurrentColor = c;
        }

        private Color GetColor(JalmeRiaColor c = JalmeRiaColor.Blue)
        {
            switch (c)
            {
                case JalmeRiaColor.Red: return Color.FromArgb(215, 8, 68);
                case JalmeRiaColor.Green: return Color.FromArgb(10, 187, 84);
                default: return Color.FromArgb(8, 120, 215);
            }
        }

        /// <summary>
        /// The fill width depends on the control width, so the whole control is repainted.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            Invalidate();
        }

        /// <summary>
        /// Paints only the filled part and never clears the rest. Forward sweeps therefore build on
        /// earlier paints, and the reversed sweep's BackColor brush erases them from the left.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            Color fillColor = GetColor(CurrentColor);
            SolidBrush brush = new SolidBrush(IsInfiniteScroll && InfiniteScrollIsReversed ? BackColor : fillColor);
            try
            {
                Rectangle rec = e.ClipRectangle;
                // The width is PercentDone times the width less 4, floored at 0; with Maximum 100,
                // DoubleValue 50 and width 200, the fill is 96 pixels.
                double size = PercentDone * rec.Width;
                int x = (int)(size - 4 < 0 ? 0 : size - 4);
                rec.Width = x;

                // Only the height can still be negative here, since the width was floored at 0.
                if (rec.Width < 0 || rec.Height < 0) { return; }
                e.Graphics.FillRectangle(brush, rec);
            }
            finally
            {
                brush.Dispose();
            }
        }



        /// <summary>
        /// Hides Control.Dispose so that calls through this type go straight to Dispose(true).
        /// </summary>
        public new void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Stops the timer before the base disposal, so later ticks do not paint a disposed
        /// control.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            StopInfiniteScroll();
            base.Dispose(disposing);
        }

        internal void ToggleInfiniteScroll(bool enable = true)
        {
            if (enable)
            {
                StartInfiniteScroll();
            }
            else
            {
                StopInfiniteScroll();
            }
        }
    }
}
