namespace MelleRa.Windows.Controls.Gantt.View
{
    using System.Windows.Input;

    /// <summary>
    /// Abstract class for performing mouse tracking logic on the chart from a time-header
    /// </summary>
    internal abstract class TimeSpanHeaderMouseTracker
    {
        #region Member Variables

        /// <summary>
        /// Measured relative to Headers.GanttChart, in pixels.
        /// </summary>
        private double xLatestPos = 0;
        private TimeSpanHeaders _headers;
        private bool _isDragging = false;

        #endregion Member Variables

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="TimeSpanHeaderMouseTracker"/> class.
        /// </summary>
        /// <param name="headers">The headers.</param>
        public TimeSpanHeaderMouseTracker(TimeSpanHeaders headers)
        {
            _headers = headers;
        }

        #endregion Constructors

        #region Member Properties

        /// <summary>
        /// Gets an instance of the gantt chart header
        /// </summary>
        protected TimeSpanHeaders Headers
        {
            get { return _headers; }
        }

        /// <summary>
        /// Gets or sets the X value where the latest mouse position has been recorded at.
        /// </summary>
        protected double LatestPos
        {
            get { return xLatestPos; }
            set { xLatestPos = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether or not the logic is currently held in a dragging mode
        /// </summary>
        public bool IsDragging
        {
            get
            {
                return _isDragging;
            }

            // Acts only on an actual change. Capture keeps move and release events reaching the
            // headers while the pointer is outside them. Ending a drag runs OnDoneDragging once.
            set
            {
                if (_isDragging != value)
                {
                    _isDragging = value;
                    // Static and shared by all trackers; it holds the state of whichever tracker
                    // changed last.
                    IsDraggingGlobal = value;

                    if (_isDragging)
                    {
                        _headers.CaptureMouse();
                    }
                    else
                    {
                        _headers.ReleaseMouseCapture();
                        OnDoneDragging();
                    }
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is dragging global.
        /// </summary>
        public static bool IsDraggingGlobal { get; private set; }

        #endregion Member Properties

        #region Virtual Methods

        /// <summary>
        /// Called when done dragging
        /// </summary>
        protected abstract void OnDoneDragging();

        #endregion Virtual Methods
    }

    /// <summary>
    /// Scroll from time span header
    /// </summary>
    internal class TimeSpanHeaderScrollTracker : TimeSpanHeaderMouseTracker
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="TimeSpanHeaderScrollTracker"/> class.
        /// </summary>
        /// <param name="headers">The headers.</param>
        public TimeSpanHeaderScrollTracker(TimeSpanHeaders headers) :
            base(headers)
        {
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Start drag event from the mouse.
        /// </summary>
        /// <param name="args">args passed from mouse event</param>
        /// <param name="leftButtonDown">Left button WAS pressed</param>
        public bool StartDragging(MouseButtonEventArgs args, bool leftButtonDown)
        {
            // Taken relative to the chart so that the deltas are in chart pixels.
            LatestPos = args.GetPosition(Headers.GanttChart).X;

            // Capture starts before panning begins.
            IsDragging = true;

            // Begin translation presentation mode
            Headers.GanttChart.StartPanning();

            return true;
        }

        /// <summary>
        /// Mouse has moved to the given tag
        /// </summary>
        /// <param name="args">args passed from mouse event</param>
        public void MouseMovedTo(MouseEventArgs args)
        {
            if (IsDragging)
            {
                double xCurrPos = args.GetPosition(Headers.GanttChart).X;
                // Moving from x=300 to x=280 gives a delta of 20, which is passed to ScrollBy.
                double delta = LatestPos - xCurrPos;
                // Updated on every move, so each scroll step covers only the movement since the
                // previous event.
                LatestPos = xCurrPos;

                Headers.GanttChart.ScrollBy(delta);
            }
        }

        /// <summary>
        /// Perform the action when we are done dragging and detached from this component
        /// </summary>
        protected override void OnDoneDragging()
        {
            // The computed start time is refreshed once, when the drag ends, not on every move.
            Headers.GanttChart.RefreshComputedStartTime();
        }

        #endregion Methods
    }

    /// <summary>
    /// Zoom from time span header
    /// </summary>
    internal class TimeSpanHeaderZoomTracker : TimeSpanHeaderMouseTracker
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="TimeSpanHeaderZoomTracker"/> class.
        /// </summary>
        /// <param name="headers">The headers.</param>
        public TimeSpanHeaderZoomTracker(TimeSpanHeaders headers) :
            base(headers)
        {
        }

        #endregion Constructors

        #region Member Properties

        /// <summary>
        /// Gets or sets the value of BTUW when the tracking first started
        /// </summary>
        private double StartBTUW
        {
            get;
            set;
        }

        #endregion Member Properties

        #region Methods

        /// <summary>
        /// Start drag event from the mouse.
        /// </summary>
        /// <param name="args">args passed from mouse event</param>
        /// <param name="leftButtonDown">Left button WAS pressed</param>
        public bool StartDragging(MouseButtonEventArgs args, bool leftButtonDown)
        {
            // LatestPos is not updated while moving, so each delta is the total from the drag
            // start.
            LatestPos = args.GetPosition(Headers.GanttChart).X;
            // Zoom is computed from this starting width, not applied step by step.
            StartBTUW = Headers.GanttBase.BaseTimeUnitWidth;

            IsDragging = true;
            return true;
        }

        /// <summary>
        /// Mouse has moved to the given tag
        /// </summary>
        /// <param name="args">args passed from mouse event</param>
        public void MouseMovedTo(MouseEventArgs args)
        {
            if (IsDragging)
            {
                double xCurrPos = args.GetPosition(Headers.GanttChart).X;
                double delta = LatestPos - xCurrPos;

                // Every 5 pixels of drag changes the width by 1. With a start width of 30,
                // dragging right by 50 gives delta -50 and a width of 40, while dragging left by
                // 50 gives 20. The result goes through ValidateAndSetBaseTimeUnitWidth.
                double newValue = StartBTUW - (delta / 5);

                Headers.GanttBase.ValidateAndSetBaseTimeUnitWidth(newValue);
            }
        }

        /// <summary>
        /// Perform the action when we are done dragging and detached from this component
        /// </summary>
        protected override void OnDoneDragging()
        {
            Headers.GanttChart.RefreshComputedStartTime();
        }

        #endregion Methods
    }
}
