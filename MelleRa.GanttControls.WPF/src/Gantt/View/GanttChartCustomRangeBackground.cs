namespace MelleRa.Windows.Controls.Gantt.View
{
    using MelleRa.Windows.Controls.Gantt.Utils;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Background control.
    /// </summary>
    public class GanttChartCustomRangeBackground : GanttChartScaleBackground
    {
        #region DP's

        /// <summary>
        /// Collection of custom ranges to draw on the background.
        /// </summary>
        public static readonly DependencyProperty CustomChartBackgroundRangesProperty = DependencyProperty.Register(
            "CustomChartBackgroundRanges",
            typeof(CustomRangesInfos),
            typeof(GanttChartCustomRangeBackground),
            new PropertyMetadata(null, CustomRangesChanged));

        #endregion DP's

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="GanttChartCustomRangeBackground"/> class.
        /// </summary>
        public GanttChartCustomRangeBackground()
        {
            this.DefaultStyleKey = typeof(GanttChartCustomRangeBackground);
        }

        #endregion Constructor

        #region Overridden Methods

        /// <summary>
        /// Invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate" />. In simplest terms, this means the method is called just before a UI element displays in an app. For more information, see Remarks.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // Rebuilds once the template is applied, so ranges and view times set before that are
            // drawn.
            base.OnApplyTemplate();
            UpdateTimeUnits();
        }

        #endregion Overridden Methods

        /// <summary>
        /// Gets or sets the collection of ranges to highlight.
        /// </summary>
        public CustomRangesInfos CustomChartBackgroundRanges
        {
            get { return (CustomRangesInfos)GetValue(CustomChartBackgroundRangesProperty); }
            set { SetValue(CustomChartBackgroundRangesProperty, value); }
        }

        /// <summary>
        /// Detaches from the old collection before attaching to the new one, so a replaced
        /// CustomRangesInfos stops triggering rebuilds. Then rebuilds once, which clears the
        /// overlays when the new value is null.
        /// </summary>
        private static void CustomRangesChanged(
            DependencyObject sender,
            DependencyPropertyChangedEventArgs args)
        {
            var gcbg = (GanttChartCustomRangeBackground)sender;
            if (args.OldValue != null)
            {
                gcbg.CustomRangeUnset(args.OldValue as CustomRangesInfos);
            }

            if (args.NewValue != null)
            {
                gcbg.CustomRangeSet(args.NewValue as CustomRangesInfos);
            }

            gcbg.UpdateTimeUnits();
        }

        private void CustomRangeUnset(CustomRangesInfos customRangesInfo)
        {
            customRangesInfo.DiscreetCustomRanges.CollectionChanged -= DiscreetCustomRanges_CollectionChanged;
        }

        private void CustomRangeSet(CustomRangesInfos customRangesInfo)
        {
            customRangesInfo.DiscreetCustomRanges.CollectionChanged += DiscreetCustomRanges_CollectionChanged;
        }

        private void DiscreetCustomRanges_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateTimeUnits();
        }

        /// <summary>
        /// Updates the time units.
        /// </summary>
        public override void UpdateTimeUnits()
        {
            // Cleared first so that an early return leaves no overlays from an earlier view or
            // range set.
            ItemsSource = null;

            // An empty or inverted view (end at or before start), or no ranges object, draws
            // nothing.
            if (ViewEndTime <= ViewStartTime || CustomChartBackgroundRanges == null)
            {
                return;
            }

            var times = new List<CustomRangeTimeUnit>();

            // Discrete ranges are copied into a local list, so adding the repeating ranges never
            // alters the observed collection.
            var items = new List<CustomRangeInfo>();
            foreach (var item in CustomChartBackgroundRanges.DiscreetCustomRanges)
            {
                items.Add(item);
            }

            // Repeating ranges are requested for the current view window only; handlers of the
            // raised event fill args.CustomRanges.
            var args = new CustomRangeInformationEventArgs(ViewStartTime, ViewEndTime);
            CustomChartBackgroundRanges.RaiseProvideRepeatingCustomRanges(args);

            foreach (var item in args.CustomRanges)
            {
                items.Add(item);
            }

            // A range is kept when its start lies in [ViewStartTime, ViewEndTime), its end lies
            // in (ViewStartTime, ViewEndTime], or it covers the whole view.
            foreach (var customRangeInfo in items)
            {
                // in view range
                if ((customRangeInfo.StartTime >= ViewStartTime && customRangeInfo.StartTime < ViewEndTime) ||
                    (customRangeInfo.EndTime > ViewStartTime && customRangeInfo.EndTime <= ViewEndTime) ||
                    (customRangeInfo.StartTime < ViewStartTime && customRangeInfo.EndTime > ViewEndTime))
                {
                    // Pixel width is the duration in hours converted to base units, times the
                    // pixels per base unit. If the conversion gives 0.5 units and
                    // BaseTimeUnitWidth is 20, the width is 10.
                    var crWidth = customRangeInfo.EndTime - customRangeInfo.StartTime;
                    TimeScaleType crType = TimeScaleType.Hours;
                    double crValue = crWidth.TotalHours;
                    double crPixelWidth = TimeComputingUtils.ConvertToUnitsOfBaseType(BaseTimeScaleType, crType, crValue) * BaseTimeUnitWidth;

                    // Negative when the range starts before the view, which places the overlay
                    // left of the canvas origin.
                    var crDistanceFromViewStart = customRangeInfo.StartTime - ViewStartTime;

                    double crDistanceHours = crDistanceFromViewStart.TotalHours;
                    double crCanvasLeft = TimeComputingUtils.ConvertToUnitsOfBaseType(BaseTimeScaleType, crType, crDistanceHours) * BaseTimeUnitWidth;

                    times.Add(new CustomRangeTimeUnit(crPixelWidth, crCanvasLeft, customRangeInfo));
                }
            }

            ItemsSource = times;
        }

        /// <summary>
        /// When implemented in a derived class, returns class-specific <see cref="T:System.Windows.DependencyObject" /> to use as the container element.
        /// </summary>
        /// <returns>
        /// A class-specific <see cref="T:System.Windows.DependencyObject" /> to use as the container element.
        /// </returns>
        protected override DependencyObject GetContainerForItemOverride()
        {
            // Each item gets a container that binds Width and Canvas.Left to its
            // CustomRangeTimeUnit.
            return new GanttCustomRangeBackground(this);
        }

        /// <summary>
        /// When implemented in a derived class, undoes the effects of the <see cref="M:System.Windows.Controls.ItemsControl.PrepareContainerForItemOverride(System.Windows.DependencyObject,System.Object)" /> method.
        /// </summary>
        /// <param name="element">The container element.</param>
        /// <param name="item">The item.</param>
        protected override void ClearContainerForItemOverride(DependencyObject element, object item)
        {
            // Also detaches the container from the parent's SizeChanged, so a cleared container no
            // longer tracks the parent height.
            base.ClearContainerForItemOverride(element, item);
            ((GanttCustomRangeBackground)element).ClearBindings();
        }

        /// <summary>
        /// When implemented in a derived class, determines if the specified item is (or is eligible to be) its own container.
        /// </summary>
        /// <param name="item">The item to check.</param>
        /// <returns>
        /// True if the item is (or is eligible to be) its own container; otherwise, false.
        /// </returns>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            if (item as GanttCustomRangeBackground != null)
            {
                return true;
            }

            return false;
        }
    }
}
