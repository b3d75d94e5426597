/*
 * Smooth vertical scrolling: wheel input, and drag hovering near the top or bottom edge, feed a
 * pending pixel delta. A single async loop on the UI thread drains that delta in fixed ticks. Each
 * tick divides the delta by EasingDelta and moves the offset by the result. _isScrolling keeps
 * only one loop running, and the loop ends once the remaining delta is 1 pixel or less.
 */
using System;
using System.Windows.Controls;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Windows.Input;
using System.Windows;

namespace Elrevo.Controls
{
    public class FlawlessScrollViewer : ScrollViewer
    {
        private double _delta = 0;
        private bool _isScrolling;
        private readonly Stopwatch _sw = new Stopwatch();
        protected double EasingDelta = 1.1;
        protected int Delay = 10;
        protected double Multiplier = .16;

        public FlawlessScrollViewer()
        {
            // Reuses the stock ScrollViewer style and template for this subclass.
            DefaultStyleKey = typeof(ScrollViewer);

            DataContextChanged += (s, e) =>
            {
                // Zeroing the delta makes a running loop stop at its next check, and new content
                // starts at the top.
                _delta = 0;
                ScrollToVerticalOffset(0);
            };
        }

        protected override void OnDragOver(DragEventArgs e)
        {
            var pos = e.GetPosition(this); // in relation to the viewport, not the content

            // Within 30 pixels of the top edge the delta is set, not added, to 10, so each
            // drag-over event restarts the same ease of about 91 pixels over 25 ticks; near the
            // bottom edge, -10 scrolls down.
            if (pos.Y < 30)
            {
                _delta = 10;

                if (!_isScrolling)
                    StartScrolling();
            }
            else if (pos.Y > ActualHeight - 30)
            {
                _delta = -10;

                if (!_isScrolling)
                    StartScrolling();
            }
            base.OnDragOver(e);
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            e.Handled = true;
            Scroll(e.Delta);
            base.OnMouseWheel(e);
        }

        public void Scroll(double delta)
        {
            // Each event is capped at 120; one notch up gives 120 * 0.16 = 19.2, which eases out
            // over 31 ticks (about 310 ms at Delay 10) for roughly 182 pixels.
            _delta += Math.Min(Math.Abs(delta), 120) * Math.Sign(delta) * Multiplier;

            if (!_isScrolling)
                StartScrolling();
        }

        private async void StartScrolling()
        {
            _isScrolling = true;
            _sw.Start();

            var ticksDone = 0;
            while (Math.Abs(_delta) > 1)
            {
                // Ticks come from elapsed time, so a late wakeup catches up with several easing
                // steps at once; the +1 applies the first tick on the first pass.
                var currentTick = _sw.ElapsedMilliseconds / Delay + 1;
                if (currentTick > ticksDone)
                {
                    var o = VerticalOffset;
                    while (currentTick > ticksDone)
                    {
                        _delta = _delta / EasingDelta;
                        o -= _delta;
                        ticksDone++;
                    }
                    ScrollToOffset(o);
                }

                await Task.Delay(Delay);
            }

            // Resetting the stopwatch makes the next run count its ticks from zero again.
            _sw.Reset();
            _isScrolling = false;
        }

        private void ScrollToOffset(double offset)
        {
            if (offset <= 0)
                offset = 0;
            else
                offset = Math.Min(offset, ExtentHeight);
            ScrollToVerticalOffset(offset);
        }
    }
}
