/*
 * Drives edge auto-scrolling of a Gantt chart while the pointer moves near the borders of its
 * visible area, and pages the chart left or right once the horizontal scroll range runs out. The
 * constructor fixes the visible rectangle once, in the gantt base's coordinates. Each MouseMovedTo
 * call cancels any running scroll or paging, then picks a mode from the pointer's distance to the
 * edges. A 50 ms DispatcherTimer repeats that mode's step until the next move or StopTracking. At
 * an end of the horizontal range, a progress popup at the mouse pages the chart when it completes.
 * EndTracking detaches from the chart's ScrollChanged event.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Interop;
using System.Windows.Threading;
using MelleRa.GanttControls.ModelsUtils;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using MelleRa.Windows.Controls.Gantt;
using MelleRa.Windows.Controls.Gantt.Utils;
using MelleRa.Windows.Controls.Gantt.Controls.Primitives;
namespace MelleRa.Windows.Controls.FlexyGantt
{
    internal class AutoScrollTracker
    {
        /// <summary>
        /// True when the pages taken since construction or the last EndTracking don't cancel out.
        /// Each completed left page subtracts one and each right page adds one, so one page left
        /// and one page right leave zero and give false.
        /// </summary>
        public bool HasPaged
        {
            get
            {
                return pagingCount != 0;
            }
        }
        public bool EnablePagingOnAutoScroll { get; set; }
        /// <summary>
        /// Horizontal distance scrolled since the last MouseMovedTo, because that call re-reads
        /// StartXScrollPos. A positive value means the view moved toward the right end.
        /// </summary>
        public double GetOffsetDueToHScroll()
        {
            return this.GanttChart.ScrollViewerElement.HorizontalOffset - StartXScrollPos;
        }
        /// <summary>
        /// Vertical distance scrolled since construction: this class sets StartYScrollPos only in
        /// the constructor, although callers can overwrite the public field.
        /// </summary>
        public double GetOffsetDueToVScroll()
        {
            return this.GanttChart.VerticalScrollViewerElement.VerticalOffset - StartYScrollPos;
        }
        private System.Windows.Controls.ScrollViewer HorzScrollElement;
        /// <summary>
        /// topLeft and bottomRight bound the visible chart area and are computed only in the
        /// constructor, so later layout changes don't move the scroll zones. mouseCurPos is the
        /// last point passed to MouseMovedTo, in the same coordinate space.
        /// </summary>
        private Point topLeft, bottomRight, mouseCurPos;
        private DispatcherTimer scrollTimer = new DispatcherTimer();
        private MelleRa.Windows.Controls.Gantt.GanttBase GanttBase;
        private MelleRa.Windows.Controls.Gantt.GanttTableBase GridTable;
        private MelleRa.Windows.Controls.Gantt.GanttChart GanttChart;
        private AutoScrollModes asMode;
        /// <summary>
        /// If the second constructor sets this to Left or Right, only 25 px horizontal zones are
        /// tested. Any other value, including the default None, uses 30 px horizontal and 20 px
        /// vertical zones.
        /// </summary>
        private AutoScrollModes ValidateScrollMode;
        private CircularProgressPopup circularProgress = new CircularProgressPopup();
        public double StartXScrollPos, StartYScrollPos;
        private int pagingCount;
        public Delegate AdjustPopupPosition;
        public event EventHandler<EventArgs> OnScroll;
        public AutoScrollTracker(MelleRa.Windows.Controls.Gantt.GanttBase ganttBase)
        {
            asMode = AutoScrollModes.None; // initialize to first
            this.GanttBase = ganttBase;
            this.GanttChart = ganttBase.GanttChart;
            this.HorzScrollElement = this.GanttChart.ScrollViewerElement;
            GridTable = ganttBase.GetGanttTable() as MelleRa.Windows.Controls.Gantt.GanttTableBase;
            StartXScrollPos = this.GanttChart.ScrollViewerElement.HorizontalOffset;
            StartYScrollPos = this.GanttChart.VerticalScrollViewerElement.VerticalOffset;
            // Compute top-left and bottom-right of visible portion of grid
            Point gridTopLeft = GanttBase.TransformToVisual(this.GanttChart).Inverse.Transform(new Point(0, 0));
            // The inverse transforms map each element's origin into the gantt base's coordinates.
            // The corner takes X from the chart mapping and Y from the vertical scroll viewer
            // mapping.
            Point gridTopLeftVert = GanttBase.TransformToVisual(this.GanttChart.VerticalScrollViewerElement).Inverse.Transform(new Point(0, 0));
            topLeft = new Point(gridTopLeft.X, gridTopLeftVert.Y);
            // Example: a corner at (100, 40) with a 600 x 300 viewport gives a bottom-right of
            // (700, 340).
            bottomRight = new System.Windows.Point(topLeft.X + HorzScrollElement.ViewportWidth, topLeft.Y + this.GanttChart.VerticalScrollViewerElement.ViewportHeight);
            // Re-raises every horizontal scroll change as OnScroll until EndTracking removes this
            // handler.
            this.GanttChart.ScrollViewerElement.ScrollChanged += new ScrollChangedEventHandler(ScrollViewerElement_ScrollChanged);
            this.pagingCount = 0;
            this.EnablePagingOnAutoScroll = true;
            
            // The popup opens at the mouse point, shifted by half its own width and height.
            circularProgress.Placement = System.Windows.Controls.Primitives.PlacementMode.MousePoint;
            circularProgress.HorizontalOffset += circularProgress.Width / 2;
            circularProgress.VerticalOffset += circularProgress.Height / 2;
        }

        private void ScrollViewerElement_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (OnScroll != null)
                OnScroll(this, EventArgs.Empty);
        }

        public AutoScrollTracker(MelleRa.Windows.Controls.Gantt.GanttBase ganttBase, AutoScrollModes validateScrollMode): this(ganttBase)
        {
            this.ValidateScrollMode = validateScrollMode;
        }
        public void MouseMovedTo(Point pt)
        {
            MouseMovedTo(pt, false);
        }
        public void MouseMovedTo(Point pt, bool canVerticallyScroll)
        {
            // Re-reading the start here makes GetOffsetDueToHScroll count only from this move.
            StartXScrollPos = this.GanttChart.ScrollViewerElement.HorizontalOffset;
            // Clearing the mode first stops the timer and cancels any paging progress. It also
            // makes the AutoScrollMode setter see a change, so the timer restarts even when the
            // pointer stays in the same zone. A point outside every zone leaves the mode at None,
            // and nothing scrolls.
            removeScrollTimers();
            mouseCurPos = pt;
            CheckForScroll(canVerticallyScroll);
        }
        private void CheckForScroll(bool canVerticallyScroll)
        {
            // Left and Right validation modes run the same test with a 25 px zone and never choose
            // vertical scrolling.
            if (this.ValidateScrollMode == AutoScrollModes.Left)
            {
                const int threshold = 25;
                if (mouseCurPos.X <= topLeft.X + threshold)
                {
                    AutoScrollMode = AutoScrollModes.Left;
                }
                else if (mouseCurPos.X >= bottomRight.X - threshold)
                {
                    AutoScrollMode = AutoScrollModes.Right;
                }
            }
            else if (this.ValidateScrollMode == AutoScrollModes.Right)
            {
                const int threshold = 25;
                if (mouseCurPos.X <= topLeft.X + threshold)
                {
                    AutoScrollMode = AutoScrollModes.Left;
                }
                else if (mouseCurPos.X >= bottomRight.X - threshold)
                {
                    AutoScrollMode = AutoScrollModes.Right;
                }
            }
            else
            {
                const int horzThreshold = 30;
                const int verThreshold = 20;
                // With a corner X of 100 and a 600 px viewport, X up to 130 picks Left and X from
                // 670 picks Right. Left wins if both hold. Vertical zones are tested only when
                // neither horizontal zone matched, the chart isn't virtualized and the caller
                // allowed vertical scrolling.
                if (mouseCurPos.X <= topLeft.X + horzThreshold)
                {
                    AutoScrollMode = AutoScrollModes.Left;
                }
                else if (mouseCurPos.X >= bottomRight.X - horzThreshold)
                {
                    AutoScrollMode = AutoScrollModes.Right;
                }
                else if (!this.GanttChart.UseChartVirtualization & canVerticallyScroll)
                {
                    if (mouseCurPos.Y <= topLeft.Y + verThreshold)
                    {
                        AutoScrollMode = AutoScrollModes.Up;
                    }
                    else if (mouseCurPos.Y >= bottomRight.Y - verThreshold)
                    {
                        AutoScrollMode = AutoScrollModes.Bottom;
                    }
                }
            }
        }
        public enum AutoScrollModes
        {
            None,
            Left,
            Right,
            Up,
            Bottom
        }
        private AutoScrollModes AutoScrollMode
        {
            get
            {
                return asMode;
            }
            set
            {
                // Acts only on a real change. removeScrollTimers detaches the previous ScrollTick
                // before it is attached again, so the timer carries a single subscription. Any
                // mode other than None restarts the 50 ms timer.
                if (asMode != value)
                {
                    removeScrollTimers();
                    if (value != AutoScrollModes.None)
                    {
                        scrollTimer.Interval = new TimeSpan(0, 0, 0, 0, 50);
                        scrollTimer.Tick += new EventHandler(ScrollTick);
                        scrollTimer.Start();
                    }
                    asMode = value;
                }
            }
        }
        private void ScrollTick(object sender, EventArgs e)
        {
            // Runs every 50 ms for the current mode. For vertical modes, the grid's vertical
            // position is compared with 0 and 100. Up steps only above 0. Bottom steps below 100
            // and otherwise pins the grid with ScrollToPercent at 100.
            switch (AutoScrollMode)
            {
                case AutoScrollModes.Left:
                    ScrollLeft();
                    break;
                case AutoScrollModes.Right:
                    ScrollRight();
                    break;
                case AutoScrollModes.Up:
                    if (GridTable.GetVerticalScrollPosition() > 0)
                    {
                        GridTable.ScrollUp();
                    }
                   
                    break;
                case AutoScrollModes.Bottom:
                   if (this.GridTable.GetVerticalScrollPosition() < 100)
                   {
                       GridTable.ScrollDown();
                   }
                   else
                   {
                       GridTable.ScrollToPercent(ScrollDirection.Down, 100);
                   }
                   
                    break;
            }
        }
        private void ScrollLeft()
        {
            // At offset 0 nothing is left to scroll. If paging is enabled and no progress is
            // running, the popup starts, and its completion pages left. The handler is removed
            // before it is added, so repeated ticks don't stack it.
            if (this.GanttChart.ScrollViewerElement.HorizontalOffset == 0)
            {
                if (this.GanttChart.ScrollViewerElement.HorizontalOffset == 0 && !circularProgress.IsProgressing)
                {
                    if (EnablePagingOnAutoScroll)
                    {
                        circularProgress.StartProgressing();
                        circularProgress.ProgressCompleted -= new EventHandler(pageLeft_ProgressCompleted);
                        circularProgress.ProgressCompleted += new EventHandler(pageLeft_ProgressCompleted);
                    }
                }
                else
                {
                    this.GanttChart.ScrollContentPresenter.LineLeft();
                }
            }
            else
            {
                // Steps 16 px, doubled to 32 when the pointer is within 15 px of the left edge,
                // and clamps at 0. From offset 20 with the pointer 10 px in, 20 - 32 = -12 becomes
                // 0.
                double horzOffset = 16d;
                if (mouseCurPos.X - topLeft.X < 15)
                    horzOffset = horzOffset * 2;

                double targetOffset = this.GanttChart.ScrollContentPresenter.HorizontalOffset - horzOffset;

                if (targetOffset < 0)
                    targetOffset = 0;

                this.GanttChart.ScrollContentPresenter.SetHorizontalOffset(targetOffset);

                
            }
        }

        private void pageLeft_ProgressCompleted(object sender, EventArgs e)
        {
            // A completed left page lowers the net count that HasPaged reads.
            pagingCount--; 
            this.GanttChart.PageLeft();
        }

        private void ScrollRight()
        {
            // The right end is reached when the offset equals ScrollableWidth. With paging
            // disabled, the tick does nothing there. While a progress is already running, the else
            // branch clamps to ScrollableWidth, so the view stays put.
            if ((this.GanttChart.ScrollViewerElement.HorizontalOffset == this.GanttChart.ScrollViewerElement.ScrollableWidth) && !circularProgress.IsProgressing)
            {
                if (EnablePagingOnAutoScroll)
                {
                    circularProgress.StartProgressing();
                    circularProgress.ProgressCompleted -= new EventHandler(pageRight_ProgressCompleted);
                    circularProgress.ProgressCompleted += new EventHandler(pageRight_ProgressCompleted);
                }
            }
            else
            {
                // Mirrors ScrollLeft. From offset 480 with ScrollableWidth 500 and the pointer 5
                // px from the right edge, 480 + 32 = 512 is clamped to 500.
                double horzOffset = 16d;
                if (bottomRight.X - mouseCurPos.X < 15)
                    horzOffset = horzOffset * 2;

                double targetOffset = this.GanttChart.ScrollContentPresenter.HorizontalOffset + horzOffset;

                if (targetOffset > this.GanttChart.ScrollViewerElement.ScrollableWidth)
                    targetOffset = this.GanttChart.ScrollViewerElement.ScrollableWidth;

                this.GanttChart.ScrollContentPresenter.SetHorizontalOffset(targetOffset);
                
            }
        }
        private void pageRight_ProgressCompleted(object sender, EventArgs e)
        {
            pagingCount++;
            this.GanttChart.PageRight();
        }
        
        /// <summary>
        /// Shared teardown used by every mode change and by StopTracking. It writes asMode directly
        /// instead of through the property, because the property's setter calls this method.
        /// </summary>
        private void removeScrollTimers()
        {
            scrollTimer.Stop();
            circularProgress.ProgressCompleted -= new EventHandler(pageLeft_ProgressCompleted);
            circularProgress.ProgressCompleted -= new EventHandler(pageRight_ProgressCompleted);
            circularProgress.CancelProgress();
            asMode = AutoScrollModes.None;
            scrollTimer.Tick -= new EventHandler(ScrollTick);
        }
        public void StopTracking()
        {
            removeScrollTimers();
        }
        public void EndTracking()
        {
            // After stopping, it unhooks ScrollChanged so OnScroll no longer fires, and zeroes the
            // page count so HasPaged reads false.
            StopTracking();
            
            this.GanttChart.ScrollViewerElement.ScrollChanged -= new ScrollChangedEventHandler(ScrollViewerElement_ScrollChanged);
            this.pagingCount = 0;
        }
    }
}
