namespace MelleRa.Windows.Controls.Gantt.View
{
    using MelleRa.Windows.Controls.Gantt.Utils;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Media;

    /// <summary>
    /// Background control.
    /// </summary>
    public class GanttTimeUnitBackground : ContentControl, ICanClearBindings
    {
        #region DP's

        /// <summary>
        /// Identifies the <see cref="TimeUnit"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty TimeUnitProperty = DependencyProperty.Register(
            "TimeUnit",
            typeof(TimeUnit),
            typeof(GanttTimeUnitBackground),
            new PropertyMetadata(null));

        /// <summary>
        /// Identifies the <see cref="IsWorkingTime"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsWorkingTimeProperty = DependencyProperty.Register(
            "IsWorkingTime",
            typeof(bool),
            typeof(GanttTimeUnitBackground),
            new PropertyMetadata(true, PropertyChangedCallback));

        /// <summary>
        /// Identifies the NonWorkingTimeBackground dependency property.
        /// </summary>
        public static readonly DependencyProperty NonWorkingTimeBackgroundProperty = DependencyProperty.Register(
            "NonWorkingTimeBackground",
            typeof(Brush),
            typeof(GanttTimeUnitBackground),
            new PropertyMetadata(null, PropertyChangedCallback));

        /// <summary>
        /// Identifies the WorkingTimeBackground dependency property.
        /// </summary>
        public static readonly DependencyProperty WorkingTimeBackgroundProperty = DependencyProperty.Register(
            "WorkingTimeBackground",
            typeof(Brush),
            typeof(GanttTimeUnitBackground),
            new PropertyMetadata(null, PropertyChangedCallback));

        /// <summary>
        /// Identifies the <see cref="Type"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty TypeProperty = DependencyProperty.Register(
            "Type",
            typeof(TimeScaleType),
            typeof(GanttTimeUnitBackground),
            new PropertyMetadata(TimeScaleType.Days));

        /// <summary>
        /// Identifies the <see cref="Level"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty LevelProperty = DependencyProperty.Register(
            "Level",
            typeof(int),
            typeof(GanttTimeUnitBackground),
            new PropertyMetadata(-1, PropertyChangedCallback));

        /// <summary>
        /// Identifies the <see cref="IsHighlighted"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsHighlightedProperty = DependencyProperty.Register(
            "IsHighlighted",
            typeof(bool),
            typeof(GanttTimeUnitBackground),
            new PropertyMetadata(false, PropertyChangedCallback));

        #endregion DP's

        #region Member Variables

        private GanttChartScaleBackground _parent;

        #endregion Member Variables

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="GanttTimeUnitBackground" /> class.
        /// </summary>
        /// <param name="parent">The parent.</param>
        public GanttTimeUnitBackground(GanttChartScaleBackground parent)
        {
            // Level is bound to the parent, the brushes to the nearest GanttChartBackground, and
            // IsWorkingTime to this container's own TimeUnit.
            DefaultStyleKey = typeof(GanttTimeUnitBackground);

            _parent = parent;
            var b = new Binding("Level");
            b.Source = parent;
            SetBinding(LevelProperty, b);

            b = new Binding("WorkingTimeBackground");
            // The ancestor is resolved once, when the container is created.
            b.Source = parent.FindAncestor<GanttChartBackground>();
            SetBinding(WorkingTimeBackgroundProperty, b);

            b = new Binding("NonWorkingTimeBackground");
            b.Source = parent.FindAncestor<GanttChartBackground>();
            SetBinding(NonWorkingTimeBackgroundProperty, b);

            // A self-relative path through TimeUnit, so IsWorkingTime follows whatever TimeUnit
            // OnContentChanged assigns.
            b = new Binding("TimeUnit.IsWorkingTime");
            b.RelativeSource = new RelativeSource(RelativeSourceMode.Self);
            SetBinding(IsWorkingTimeProperty, b);
        }

        #endregion Constructor

        /// <summary>
        /// Clears the bindings.
        /// </summary>
        public void ClearBindings()
        {
            ClearValue(LevelProperty);
            ClearValue(IsWorkingTimeProperty);
            ClearValue(WorkingTimeBackgroundProperty);
            ClearValue(NonWorkingTimeBackgroundProperty);
        }

        /// <summary>
        /// Called when the <see cref="P:System.Windows.Controls.ContentControl.Content" /> property changes.
        /// </summary>
        /// <param name="oldContent">The old value of the <see cref="P:System.Windows.Controls.ContentControl.Content" /> property.</param>
        /// <param name="newContent">The new value of the <see cref="P:System.Windows.Controls.ContentControl.Content" /> property.</param>
        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);
            // TimeUnit mirrors Content; content that is not a TimeUnit yields null.
            TimeUnit = newContent as TimeUnit;

            // Binds to the unit's highlight only when HighlightBehavior contains
            // HighlightInChartOnHeaderMouseHover and a TimeUnit is present.
            if (_parent != null && (_parent.GC.HighlightBehavior & GanttHighlightBehavior.HighlightInChartOnHeaderMouseHover) == GanttHighlightBehavior.HighlightInChartOnHeaderMouseHover && TimeUnit != null)
            {
                var b = new Binding("IsHighlighted");
                b.Source = this.TimeUnit;
                SetBinding(GanttTimeUnitBackground.IsHighlightedProperty, b);
            }
            else
            {
                // A local value replaces any highlight binding left from earlier content.
                IsHighlighted = false;
            }
        }

        /// <summary>
        /// Gets or sets the TimeUnit.
        /// </summary>
        public TimeUnit TimeUnit
        {
            get { return (TimeUnit)GetValue(TimeUnitProperty); }
            set { SetValue(TimeUnitProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether IsWorkingTime is true.
        /// </summary>
        public bool IsWorkingTime
        {
            get { return (bool)GetValue(IsWorkingTimeProperty); }
            set { SetValue(IsWorkingTimeProperty, value); }
        }

        /// <summary>
        /// Gets or sets the non working time background.
        /// </summary>
        public Brush NonWorkingTimeBackground
        {
            get { return (Brush)GetValue(NonWorkingTimeBackgroundProperty); }
            set { SetValue(NonWorkingTimeBackgroundProperty, value); }
        }

        /// <summary>
        /// Gets or sets the working time background.
        /// </summary>
        public Brush WorkingTimeBackground
        {
            get { return (Brush)GetValue(WorkingTimeBackgroundProperty); }
            set { SetValue(WorkingTimeBackgroundProperty, value); }
        }

        /// <summary>
        /// Gets or sets the Type.
        /// </summary>
        public TimeScaleType Type
        {
            get { return (TimeScaleType)GetValue(TypeProperty); }
            set { SetValue(TypeProperty, value); }
        }

        /// <summary>
        /// Gets or sets the Level.
        /// </summary>
        public int Level
        {
            get { return (int)GetValue(LevelProperty); }
            set { SetValue(LevelProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the IsHighlighted.
        /// </summary>
        public bool IsHighlighted
        {
            get { return (bool)GetValue(IsHighlightedProperty); }
            set { SetValue(IsHighlightedProperty, value); }
        }

        /// <summary>
        /// Shared by every property that affects the look. Changes to Type and TimeUnit do not run
        /// it directly.
        /// </summary>
        private static void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as GanttTimeUnitBackground).OnRecomputeLookAndFeel();
        }

        private void OnRecomputeLookAndFeel()
        {
            // Highlight takes precedence over level shading. The value is read from
            // TimeUnit.IsHighlighted; the IsHighlighted property only triggers the recompute.
            if (TimeUnit != null && _parent.GanttChart != null && TimeUnit.IsHighlighted)
            {
                Background = _parent.GanttChart.TimeUnitHighlightFill;
            }
            else
            {
                // Level 0 shades working versus non-working time. Level 1 is a transparent cell
                // with a 1-pixel right border. Any other level leaves Background and
                // BorderThickness unchanged.
                if (Level == 0)
                {
                    if (this.IsWorkingTime)
                    {
                        this.Background = this.WorkingTimeBackground;
                    }
                    else
                    {
                        this.Background = this.NonWorkingTimeBackground;
                    }
                    // The border is reset explicitly, so a container that was shown at level 1
                    // loses its separator line.
                    this.BorderThickness = new Thickness();
                }
                else if (Level == 1)
                {
                    Background = new SolidColorBrush(Colors.Transparent);
                    BorderThickness = new Thickness(0, 0, 1, 0);
                }
            }
        }
    }
}
