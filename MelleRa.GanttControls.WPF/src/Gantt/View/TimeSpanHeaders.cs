/*
 * Wraps each header definition in a TimeSpanHeader container and sends left-button drags to one of
 * two trackers. When the control loads and nothing supplies its items, it binds ItemsSource to the
 * TimeScaleHeaders of the GanttBase it sits under. The button-down handler picks the tracker from
 * the keyboard modifiers and the Gantt's options. Mouse moves go to whichever tracker reports
 * IsDragging, and button-up clears both trackers.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using MelleRa.Windows.Controls.Gantt.Utils;

namespace MelleRa.Windows.Controls.Gantt.View
{
    /// <summary>
    /// The time scale headers above the chart, one TimeSpanHeader per header definition of the
    /// Gantt. A left-button drag on them zooms the chart; with Ctrl held it scrolls the chart.
    /// </summary>
    public class TimeSpanHeaders : ItemsControl
    {
        /// <summary>
        /// Both trackers are given this control when it is constructed. Their IsDragging flags are
        /// the only state that OnMouseMove uses to route moves.
        /// </summary>
        private readonly TimeSpanHeaderScrollTracker _scrollTracker;
        private readonly TimeSpanHeaderZoomTracker _zoomTracker;

        public TimeSpanHeaders()
        {
            _scrollTracker = new TimeSpanHeaderScrollTracker(this);
            _zoomTracker = new TimeSpanHeaderZoomTracker(this);
            Loaded += TimeSpanHeaders_Loaded;
        }

        public GanttBase GanttBase
        {
            // The ancestor is looked up on each access rather than cached, so the result follows
            // where the control currently sits in the tree.
            get { return this.FindAncestor<GanttBase>(); }
        }

        public GanttChart GanttChart
        {
            get { return this.FindAncestor<GanttChart>(); }
        }

        /// <summary>
        /// The headers that are shown, from the top down.
        /// </summary>
        public List<TimeSpanHeader> GetVisibleTimeSpanHeaders()
        {
            var headers = new List<TimeSpanHeader>();
            foreach (object item in Items)
            {
                // ContainerFromItem returns null for an item whose container has not been
                // generated yet, so such items are skipped.
                var header = ItemContainerGenerator.ContainerFromItem(item) as TimeSpanHeader;
                // Hidden and collapsed headers are left out. The result keeps the order of Items.
                if (header != null && header.Visibility == Visibility.Visible)
                    headers.Add(header);
            }
            return headers;
        }

        /// <summary>
        /// Rebuilds the header texts in the current language.
        /// </summary>
        public void UpdateLocalizedStrings()
        {
            foreach (object item in Items)
            {
                var header = ItemContainerGenerator.ContainerFromItem(item) as TimeSpanHeader;
                if (header != null)
                    header.UpdateTimeUnits();
            }
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new TimeSpanHeader();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            // An item that is already a TimeSpanHeader keeps whatever HeaderInfo it has, because
            // only a TimeScaleHeaderDefinition item sets HeaderInfo below.
            return item is TimeSpanHeader;
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            var header = element as TimeSpanHeader;
            var definition = item as TimeScaleHeaderDefinition;
            // Items of any other type leave the container's HeaderInfo unset.
            if (header != null && definition != null)
                header.HeaderInfo = definition;
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            GanttBase gantt = GanttBase;
            // If either ancestor is missing, no drag starts and the event stays unhandled.
            if (gantt == null || GanttChart == null)
                return;

            // Modifiers must equal Control exactly, so Ctrl+Shift starts neither drag.
            // ScrollOptions is compared for equality, while ZoomOptions is tested as a flag, so
            // zooming works when other flags are set too. e.Handled takes the value that
            // StartDragging returns.
            if (Keyboard.Modifiers == ModifierKeys.Control && gantt.ScrollOptions == ChartScrollOptions.CtrlAndLeftMouseButtonDownDrag)
                e.Handled = _scrollTracker.StartDragging(e, true);
            else if (Keyboard.Modifiers == ModifierKeys.None && (gantt.ZoomOptions & ChartZoomOptions.LeftMouseButtonDownDrag) == ChartZoomOptions.LeftMouseButtonDownDrag)
                e.Handled = _zoomTracker.StartDragging(e, true);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            // The scroll tracker is checked first, so if both trackers report dragging, only the
            // scroll tracker gets the move.
            if (_scrollTracker.IsDragging)
                _scrollTracker.MouseMovedTo(e);
            else if (_zoomTracker.IsDragging)
                _zoomTracker.MouseMovedTo(e);
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            // Both flags are cleared without checking which drag was active.
            _scrollTracker.IsDragging = false;
            _zoomTracker.IsDragging = false;
        }

        private void TimeSpanHeaders_Loaded(object sender, RoutedEventArgs e)
        {
            GanttBase gantt = GanttBase;
            // The binding is added only when ItemsSource has neither a binding nor a value, so an
            // ItemsSource set elsewhere is kept. On a later Loaded the existing binding is found,
            // so no second binding is added.
            if (gantt != null && BindingOperations.GetBinding(this, ItemsSourceProperty) == null && ItemsSource == null)
                SetBinding(ItemsSourceProperty, new Binding("TimeScaleHeaders") { Source = gantt });
        }
    }
}
