/*
 * Shows a date label for a header cell whose data context is a TimeUnit, and highlights the cell
 * while the mouse is over it. On its first size change the grid tries each '|'-separated date
 * format of the TimeUnit in turn and keeps the first one whose measured text fits the unit's
 * width. While loaded it listens to MouseEnter and MouseLeave on its parent Border. Those handlers
 * set TimeUnit.IsHighlighted and, when the chart's highlight behaviour includes header-hover
 * highlighting, repaint the parent and grandparent Borders. The Text property writes straight into
 * the same inner TextBlock, so whichever of Text or the format fitting runs last decides what is
 * shown.
 */
namespace MelleRa.Windows.Controls.Gantt.View
{
    using MelleRa.Windows.Controls.Gantt.Utils;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;

    /// <summary>
    /// Grid Control
    /// </summary>
    public class SmartDateTimeTextBlockGrid : System.Windows.Controls.Grid
    {
        #region Member Variables

        /// <summary>
        /// Cached TimeSpanHeader ancestor. It stays null if no ancestor is found, and is then
        /// searched for again on the next access.
        /// </summary>
        private TimeSpanHeader _tsh;

        #endregion Member Variables

        #region DP's

        /// <summary>
        /// Identifies the <see cref="Text"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register(
            "Text",
            typeof(string),
            typeof(SmartDateTimeTextBlockGrid),
            new PropertyMetadata(string.Empty, TextChanged));

        #endregion DP's

        #region Member Properties

        /// <summary>
        /// The single child of this grid. It is created in the constructor, so it exists before the
        /// Text callback or UpdateContent can write to it.
        /// </summary>
        private TextBlock TextBlock
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the text.
        /// </summary>
        /// <value>The text.</value>
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        private TimeSpanHeader TimeSpanHeader
        {
            get
            {
                if (_tsh == null)
                {
                    _tsh = this.FindAncestor<TimeSpanHeader>();
                }

                return _tsh;
            }
        }

        #endregion Member Properties

        #region Callbacks

        /// <summary>
        /// Handles changes to the Text property.
        /// </summary>
        /// <param name="d">
        /// The <see cref="DependencyObject"/> on which
        /// the property has changed value.
        /// </param>
        /// <param name="e">
        /// Event data that is issued by any event that
        /// tracks changes to the effective value of this property.
        /// </param>
        private static void TextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The callback only runs once Text is set, which is after construction, so TextBlock
            // is never null here.
            var ctrl = (SmartDateTimeTextBlockGrid)d;
            ctrl.TextBlock.Text = (string)e.NewValue;
        }

        #endregion Callbacks

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="SmartDateTimeTextBlockGrid"/> class.
        /// </summary>
        public SmartDateTimeTextBlockGrid()
        {
            // The block starts with a single space rather than empty text until Text or a fitted
            // format replaces it.
            TextBlock = new TextBlock { Text = " " };
            TextBlock.FontWeight = FontWeights.Light;
            TextBlock.FontFamily = new FontFamily("Segoe UI");
            this.Children.Add(TextBlock);
            Loaded += SmartDateTimeTextBlockGrid_Loaded;
            Unloaded += SmartDateTimeTextBlockGrid_Unloaded;
            SizeChanged += SmartDateTimeTextBlockGrid_SizeChanged;
        }

        /// <summary>
        /// The handler removes itself first, so the format fitting runs only once, on the first
        /// layout that gives the grid a size. Later resizes do not re-pick a format.
        /// </summary>
        void SmartDateTimeTextBlockGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            SizeChanged -= SmartDateTimeTextBlockGrid_SizeChanged;
            UpdateContent();
        }

        #endregion Constructor

        #region Event Delegates

        /// <summary>
        /// Handlers are attached on Loaded and removed on Unloaded, so the parent Border does not
        /// keep calling this grid while it is out of the visual tree.
        /// </summary>
        void SmartDateTimeTextBlockGrid_Unloaded(object sender, RoutedEventArgs e)
        {
            StopListenToMouseMove();
        }

        void SmartDateTimeTextBlockGrid_Loaded(object sender, RoutedEventArgs e)
        {
            ListenToMouseMove();
        }

        /// <summary>
        /// This assumes the parent is a Border. The same Border's DataContext is read as the
        /// TimeUnit in the mouse handlers.
        /// </summary>
        private void ListenToMouseMove()
        {
            ((Border)this.Parent).MouseEnter += SmartDateTimeTextBlockGrid_Parent_MouseEnter;
            ((Border)this.Parent).MouseLeave += SmartDateTimeTextBlockGrid_MouseLeave;
        }

        private void StopListenToMouseMove()
        {
            ((Border)this.Parent).MouseEnter -= SmartDateTimeTextBlockGrid_Parent_MouseEnter;
            ((Border)this.Parent).MouseLeave -= SmartDateTimeTextBlockGrid_MouseLeave;
        }

        /// <summary>
        /// The highlight flag is always cleared for a TimeUnit context. Backgrounds are reset to
        /// transparent only when hover highlighting is enabled, which mirrors MouseEnter.
        /// </summary>
        void SmartDateTimeTextBlockGrid_MouseLeave(object sender, MouseEventArgs e)
        {
            if (((Border)this.Parent).DataContext is TimeUnit)
            {
                ((TimeUnit)((Border)this.Parent).DataContext).IsHighlighted = false;

                // This is a bitwise test of one flag, so other behaviour flags combined with it
                // still pass.
                if ((TimeSpanHeader.GC.HighlightBehavior & GanttHighlightBehavior.HighlightInChartOnHeaderMouseHover) == GanttHighlightBehavior.HighlightInChartOnHeaderMouseHover)
                {
                    // The grandparent is expected to be a Border too. It is repainted only when it
                    // exists.
                    if ((Border)((Border)this.Parent).Parent != null)
                    {
                        ((Border)((Border)this.Parent).Parent).Background = new SolidColorBrush(
                            Colors.Transparent);
                    }

                    ((Border)this.Parent).Background = new SolidColorBrush(
                           Colors.Transparent);
                }
            }
        }

        /// <summary>
        /// IsHighlighted is set before the behaviour check, so the TimeUnit is marked even when no
        /// header repaint follows.
        /// </summary>
        void SmartDateTimeTextBlockGrid_Parent_MouseEnter(object sender, MouseEventArgs e)
        {
            ((TimeUnit)((Border)this.Parent).DataContext).IsHighlighted = true;
            if ((TimeSpanHeader.GC.HighlightBehavior & GanttHighlightBehavior.HighlightInChartOnHeaderMouseHover) == GanttHighlightBehavior.HighlightInChartOnHeaderMouseHover)
            {
                if ((Border)((Border)this.Parent).Parent != null)
                {
                    ((Border)((Border)this.Parent).Parent).Background = new SolidColorBrush(
                    Color.FromArgb(255, 68, 141, 202));
                }

                // The vertical gradient runs top to bottom at x = 0.7, with white stops whose
                // alpha falls as the offset grows.
                var lgb = new LinearGradientBrush();

                lgb.StartPoint = new Point(0.7, 0);
                lgb.EndPoint = new Point(0.7, 1);

                lgb.GradientStops.Add(new GradientStop()
                {
                    Color = Color.FromArgb(252, 255, 255, 255),
                    Offset = 0.015
                });

                lgb.GradientStops.Add(new GradientStop()
                {
                    Color = Color.FromArgb(242, 255, 255, 255),
                    Offset = 0.375
                });

                lgb.GradientStops.Add(new GradientStop()
                {
                    Color = Color.FromArgb(204, 255, 255, 255),
                    Offset = 0.6
                });

                lgb.GradientStops.Add(new GradientStop()
                {
                    Color = Color.FromArgb(127, 255, 255, 255),
                    Offset = 1.00
                });

                ((Border)this.Parent).Background = lgb;
            }
        }

        #endregion Event Delegates

        #region Member Methods

        /// <summary>
        /// This picks the widest format that still fits. For example, with "dddd d MMMM|ddd d" and
        /// a unit width of 60, the first result might measure 90 and be rejected because it is not
        /// below 54. The next, "Mon 3", might measure 30 and be kept. If no format fits, the text
        /// from the last format that did not throw stays shown.
        /// </summary>
        private void UpdateContent()
        {
            TimeUnit tu = this.DataContext as TimeUnit;
            if (tu == null)
                return;

            string format = tu.TextFormat;
            // Tag must hold a boxed DateTime for this cast.
            DateTime time = (DateTime)tu.Tag;
            double maxWidth = tu.Width;

            // With no format, the block keeps whatever Text was last set.
            if (string.IsNullOrEmpty(format))
            {
                return;
            }

            // Empty entries, such as those from "a||b", are skipped.
            string[] formats = format.Split('|');
            foreach (string s in formats)
            {
                if (string.IsNullOrEmpty(s))
                {
                    continue;
                }

                try
                {
                    TextBlock.Text = time.ToString(s);
                    // Only the measured width matters here. The height is unbounded.
                    TextBlock.Measure(new Size(maxWidth, double.MaxValue));
                    // The fit is strict and leaves a 6-pixel margin below the unit width.
                    if (TextBlock.DesiredSize.Width < maxWidth - 6)
                    {
                        return;
                    }
                }
                catch
                {
                }
            }
        }

        #endregion Member Methods
    }
}
