/*
 * Shows a popup whose progress bar a dispatcher timer moves forward one unit per tick, and
 * supplies a converter and an arc shape that turn the bar's value into a sweep angle.
 * StartProgressing opens the popup and starts the timer. When the value reaches 100, the
 * ProgressCompleted handlers run, then CancelProgress stops the timer, drops the handlers, resets
 * the value to 0 and closes the popup. The converter reads PBar, which the constructor sets after
 * the XAML has loaded.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Globalization;
using System.Windows.Media;
using System.Windows.Shapes;

namespace MelleRa.Windows.Controls.Gantt.Controls.Primitives
{
    /// <summary>
    /// Interaction logic for CircularProgressPopup.xaml
    /// </summary>
    public partial class CircularProgressPopup : Popup
    {
        /// <summary>
        /// Ticks on the UI thread, so the tick handler can change the progress bar directly; the
        /// same timer serves every run.
        /// </summary>
        System.Windows.Threading.DispatcherTimer dispatcherTimer = new System.Windows.Threading.DispatcherTimer();
        /// <summary>
        /// Constructor.
        /// </summary>
        public CircularProgressPopup()
        {
            InitializeComponent();
            dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
            // Three milliseconds per step: a run from 0 needs 100 increments, so it lasts at least
            // 300 ms, and longer when the dispatcher is busy.
            dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, 3);

            //Provided to ensure correct angle at the start of progress.
            (this.Resources["ProgressConverter"] as ProgressToAngleConverter).PBar = progressBar;
        }

        void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            // Completion needs exact equality with 100. From 0, ticks 1 to 100 raise the value to
            // 100 and tick 101 fires completion.
            if (progressBar.Value == 100)
            {
                OnProgressCompleted(sender, e);
            }
            else
            {
                progressBar.Value += 1;
            }
        }

        /// <summary>
        /// Called when the progress complets.
        /// </summary>
        public event EventHandler ProgressCompleted;

        /// <summary>
        /// Returns true when progressing.
        /// </summary>
        public bool IsProgressing
        {
            get
            {
                // Reports the popup's open state rather than the timer's, so setting IsOpen
                // directly changes this value without starting or stopping the timer.
                return IsOpen;
            }
        }

        /// <summary>
        /// Starts showing the progress.
        /// </summary>
        public void StartProgressing()
        {
            // The value is not reset here, so calling this again during a run continues from the
            // current value.
            IsOpen = true;
            dispatcherTimer.Start();
        }

        /// <summary>
        /// Cancels showing the progress.
        /// </summary>
        public void CancelProgress()
        {
            dispatcherTimer.Stop();
            // Clearing the event means each subscriber is called for at most one completion and
            // must subscribe again before the next run; a cancel drops subscribers without calling
            // them.
            ProgressCompleted = null;
            progressBar.Value = 0;
            IsOpen = false;
        }

        /// <summary>
        /// Handlers run before CancelProgress, so during the callback the popup is still open and
        /// the bar still reads 100.
        /// </summary>
        void OnProgressCompleted(object sender, EventArgs e)
        {
            if (ProgressCompleted != null)
            {
                ProgressCompleted(this, EventArgs.Empty);
            }
            CancelProgress();
        }
    }

    //Converter used to compute the angle of progress.
    class ProgressToAngleConverter : IValueConverter
    {
        internal ProgressBar PBar
        {
            get;
            set;
        }

        /// <summary>
        /// Maps the bar value to an angle: value / (Maximum - Minimum) is subtracted from 1.25 and
        /// the result is scaled by 359.999. With Minimum 0 and Maximum 100, value 0 gives about
        /// 450, 50 gives about 270 and 100 gives about 90. PBar must be set, or the division
        /// throws.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double v = (double)value;
            double start = 359.999;
            double end = v / (PBar.Maximum - PBar.Minimum);
            return start * (1.25 - end);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

   
    // Shape that draws an arc.
    class Arc : System.Windows.Shapes.Shape
    {

        /// <summary>
        /// Angle in degrees - starting, inner extent of Arc
        /// </summary>
        public double StartAngle
        {
            get { return (double)GetValue(StartAngleProperty); }
            set { SetValue(StartAngleProperty, value); }
        }

        /// <summary>
        /// Angle in degrees - ending, outer extent of Arc
        /// </summary>
        public double EndAngle
        {
            get { return (double)GetValue(EndAngleProperty); }
            set { SetValue(EndAngleProperty, value); }
        }

        public static readonly DependencyProperty StartAngleProperty =
            DependencyProperty.Register("StartAngle", typeof(double), typeof(Arc),
            new UIPropertyMetadata((double)90, new PropertyChangedCallback(UpdateArc)));

        public static readonly DependencyProperty EndAngleProperty =
            DependencyProperty.Register("EndAngle", typeof(double), typeof(Arc),
            new UIPropertyMetadata((double)0, new PropertyChangedCallback(UpdateArc)));

        protected static void UpdateArc(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as Arc).InvalidateVisual();
        }

        protected override System.Windows.Media.Geometry DefiningGeometry
        {
            get { return GetArcGeometry(); }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            drawingContext.DrawGeometry(null, new Pen(this.Stroke, this.StrokeThickness), GetArcGeometry());
        }

        private Geometry GetArcGeometry()
        {
            // The start is forced to 90, the top of the ellipse in PointAtAngle's frame, on every
            // build, so the end angle alone sets the sweep.
            this.StartAngle = 90;

            // Taking min and max lets the clockwise sweep run between the two angles whichever one
            // is larger.
            Point startPoint = PointAtAngle(Math.Min(this.StartAngle, this.EndAngle));
            Point endPoint = PointAtAngle(Math.Max(this.StartAngle, this.EndAngle));
            Size arcSize = new Size(
                Math.Max(0, (RenderSize.Width - StrokeThickness) / 2),
                Math.Max(0, (RenderSize.Height - StrokeThickness) / 2));
            bool isLargeArc = Math.Abs(this.EndAngle - this.StartAngle) < 180;
            StreamGeometry geometry = new StreamGeometry();
            using (StreamGeometryContext context = geometry.Open())
            {
                context.BeginFigure(startPoint, false, false);
                context.ArcTo(endPoint, arcSize, 0,
                    isLargeArc, SweepDirection.Clockwise, true, false);
            }
            // PointAtAngle shrinks the ellipse by a full stroke width, so shifting by half a
            // stroke keeps the stroke inside the element.
            geometry.Transform =
                new TranslateTransform(StrokeThickness / 2, StrokeThickness / 2);


            return geometry;
        }

        Point PointAtAngle(double angle)
        {
            // Angles run counterclockwise from the right edge, and y is subtracted because screen
            // y grows downward. For a 100 by 100 shape with stroke 10, 90 degrees gives (45, 0),
            // which the translation moves to (50, 5).
            double radians = angle * (Math.PI / 180);
            double xs = (RenderSize.Width - StrokeThickness) / 2;
            double ys = (RenderSize.Height - StrokeThickness) / 2;
            double x = xs + xs * Math.Cos(radians);
            double y = ys - ys * Math.Sin(radians);
            return new Point(x, y);
        }
    }
}
