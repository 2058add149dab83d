namespace MelleRa.Windows.Controls.Gantt.View
{
    using MelleRa.Windows.Controls.Gantt.Utils;
    using MelleRa.GanttControls.HierarchicalModel;
    using System.Windows;

    /// <summary>
    /// Background control.
    /// </summary>
    public class GanttChartScaleBackground : ScaleRendererBase
    {
        #region DP's

        /// <summary>
        /// Identifies the <see cref="Level"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty LevelProperty = DependencyProperty.Register(
            "Level",
            typeof(int),
            typeof(GanttChartScaleBackground),
            new PropertyMetadata(-1));

        /// <summary>
        /// Identifies the <see cref="WorkTimeSchedule"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty WorkTimeScheduleProperty = DependencyProperty.Register(
            "WorkTimeSchedule",
            typeof(WorkTimeSchedule),
            typeof(GanttChartScaleBackground),
            new PropertyMetadata(null, CalendarChangedCallback));

        /// <summary>
        /// Cached on first successful lookup. While no GanttChart ancestor is found, it stays null
        /// and the search repeats on each access.
        /// </summary>
        private GanttChart _ganttChart = null;

        #endregion DP's

        /// <summary>
        /// Gets the GanttChart control that is holding this GanttChartScaleBackground
        /// </summary>
        public GanttChart GanttChart
        {
            get
            {
                if (_ganttChart == null)
                {
                    _ganttChart = this.FindAncestor<GanttChart>();
                }

                return _ganttChart;
            }
        }

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="GanttChartScaleBackground"/> class.
        /// </summary>
        public GanttChartScaleBackground()
        {
            this.DefaultStyleKey = typeof(GanttChartScaleBackground);
        }

        #endregion Constructor

        /// <summary>
        /// Gets the resolved work time schedule
        /// </summary>
        /// <returns></returns>
        protected override WorkTimeSchedule GetWorkTimeSchedule()
        {
            // Shading uses only this control's own WorkTimeSchedule property.
            return WorkTimeSchedule;
        }

        /// <summary>
        /// Gets a value indicating whether [require time unit text].
        /// </summary>
        protected override bool RequireTimeUnitText
        {
            get
            {
                // The background only shades units, so no unit text is produced.
                return false;
            }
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
        /// Gets or sets the work time schedule.
        /// </summary>
        /// <value>The work time schedule.</value>
        public WorkTimeSchedule WorkTimeSchedule
        {
            get { return (WorkTimeSchedule)GetValue(WorkTimeScheduleProperty); }
            set { SetValue(WorkTimeScheduleProperty, value); }
        }

        private static void CalendarChangedCallback(
            DependencyObject sender,
            DependencyPropertyChangedEventArgs args)
        {
            // Any schedule change rebuilds the units so that the working and non-working shading
            // follows the new schedule.
            var scaleBackground = sender as GanttChartScaleBackground;
            scaleBackground.UpdateTimeUnits();
        }

        #region Overrdidden Methods

        /// <summary>
        /// Handles the header info changed.
        /// </summary>
        protected override void OnHeaderInfoChanged()
        {
            if (HeaderInfo != null)
            {
                // Level is the header's index among the bottom two header definitions. Containers
                // bind to it to choose the level-0 shading or the level-1 separator look.
                Level = BottomTwoHeaderDefinitions.GetIndex(HeaderInfo);
            }
            base.OnHeaderInfoChanged();
        }

        /// <summary>
        /// When implemented in a derived class, returns class-specific <see cref="T:System.Windows.DependencyObject" /> to use as the container element.
        /// </summary>
        /// <returns>
        /// A class-specific <see cref="T:System.Windows.DependencyObject" /> to use as the container element.
        /// </returns>
        protected override DependencyObject GetContainerForItemOverride()
        {
            // Containers bind Level to this control and the brushes to the nearest
            // GanttChartBackground.
            return new GanttTimeUnitBackground(this);
        }

        /// <summary>
        /// When implemented in a derived class, undoes the effects of the <see cref="M:System.Windows.Controls.ItemsControl.PrepareContainerForItemOverride(System.Windows.DependencyObject,System.Object)" /> method.
        /// </summary>
        /// <param name="element">The container element.</param>
        /// <param name="item">The item.</param>
        protected override void ClearContainerForItemOverride(DependencyObject element, object item)
        {
            base.ClearContainerForItemOverride(element, item);
        }

        /// <summary>
        /// When implemented in a derived class, determines if the specified item is (or is eligible to be) its own container.
        /// </summary>
        /// <param name="item">The item to check.</param>
        /// <returns>
        /// true if the item is (or is eligible to be) its own container; otherwise, false.
        /// </returns>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            if (item as GanttTimeUnitBackground != null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Updates the TimeScaleHeader.
        /// </summary>
        public override void UpdateTimeUnits()
        {
            // The header's cached units for the view range are used when present. A cache miss
            // falls through to the base computation.
            if (HeaderInfo != null)
            {
                var timeUnits = HeaderInfo.TimeUnitsCache.GetTimeUnitsCacheForRange(this.ViewStartTime, this.ViewEndTime);
                if (timeUnits != null)
                {
                    // Returning here skips base.UpdateTimeUnits, so cached units are used as they
                    // are.
                    this.TimeUnits = timeUnits;
                    return;
                }
            }
            else
            {
                // Without HeaderInfo, the units are cleared before the base computation runs.
                this.TimeUnits = null;
            }

            base.UpdateTimeUnits();
        }

        /// <summary>
        /// Routes the update through DelayUpdateUtil instead of rebuilding at once.
        /// </summary>
        protected override void OnUpdatedScaleTimes()
        {
            DelayUpdateUtil.TryDelayedUpdate(this, null, typeof(TimeSpanHeader));
        }

        #endregion Overrdidden Methods
    }
}
