/*
 * Items control for task rows. It builds a GanttTaskItemBar container for each item and tells the
 * owning GanttChart when each container is created and when it is released. Its visibility follows
 * two flags: ToggleVisibilityForVirtualizationSetting decides whether the control shows when chart
 * virtualization is off or when it is on. The task bar brushes and the read-only flags are only
 * stored here and have no callbacks. The GanttChart ancestor is found on first use and cached, and
 * both creating and releasing a container need it to be present.
 */
using MelleRa.Windows.Controls.Gantt.Utils;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MelleRa.Windows.Controls.Gantt.View
{
    public class GanttTaskItemsControl 
        : GanttItemsControlBase
    {
        #region Constructors

        /// <summary>
        /// Setting the default style key makes the theme style for GanttTaskItemsControl apply.
        /// UpdateVisibility then runs with the default flags, toggle true and virtualization false,
        /// which gives Visible.
        /// </summary>
        public GanttTaskItemsControl()
        {
            this.DefaultStyleKey = typeof(GanttTaskItemsControl);
            UpdateVisibility();
        }

        /// <summary>
        /// Cache for the GanttChart ancestor; it stays null until GanttChart is read and an
        /// ancestor exists.
        /// </summary>
        private GanttChart _gchart;

        #endregion Constructors      

        /// <summary>
        /// With the toggle on, the control shows only when virtualization is off; with the toggle
        /// off, it shows only when virtualization is on. For example, toggle false and
        /// UseChartVirtualization true give Visible.
        /// </summary>
        private void UpdateVisibility()
        {
            if (ToggleVisibilityForVirtualizationSetting)
                Visibility = UseChartVirtualization ?
                Visibility.Collapsed : Visibility.Visible;
            else
                Visibility = UseChartVirtualization ?
                Visibility.Visible : Visibility.Collapsed;
        }

        public bool ToggleVisibilityForVirtualizationSetting
        {
            get { return (bool)GetValue(ToggleVisibilityForVirtualizationSettingProperty); }
            set { SetValue(ToggleVisibilityForVirtualizationSettingProperty, value); }
        }

        public bool UseChartVirtualization
        {
            get { return (bool)GetValue(UseChartVirtualizationProperty); }
            set { SetValue(UseChartVirtualizationProperty, value); }
        }

        /// <summary>
        /// Both flags share VirtualizationSettingChanged, so a change to either one recomputes
        /// Visibility from both.
        /// </summary>
        public static readonly DependencyProperty ToggleVisibilityForVirtualizationSettingProperty = DependencyProperty.Register(
                        "ToggleVisibilityForVirtualizationSetting", typeof(bool)
            , typeof(GanttTaskItemsControl), new PropertyMetadata(true, VirtualizationSettingChanged));

        public static readonly DependencyProperty UseChartVirtualizationProperty = DependencyProperty.Register(
                        "UseChartVirtualization", typeof(bool)
            , typeof(GanttTaskItemsControl), new PropertyMetadata(false, VirtualizationSettingChanged));

        private static void VirtualizationSettingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var item = d as GanttTaskItemsControl;
            item.UpdateVisibility();            
        }

        #region Task bar look 

        /// <summary>
        /// These brushes have no change callback in this class; setting one only stores the value.
        /// </summary>
        public Brush TaskItemBarStroke
        {
            get { return (Brush)GetValue(TaskItemBarStrokeProperty); }
            set { SetValue(TaskItemBarStrokeProperty, value); }
        }

        public Brush SummaryItemBarStroke
        {
            get { return (Brush)GetValue(SummaryItemBarStrokeProperty); }
            set { SetValue(SummaryItemBarStrokeProperty, value); }
        }

        public Brush TaskItemBarFill
        {
            get { return (Brush)GetValue(TaskItemBarFillProperty); }
            set { SetValue(TaskItemBarFillProperty, value); }
        }

        public Brush TaskItemProgressFill
        {
            get { return (Brush)GetValue(TaskItemProgressFillProperty); }
            set { SetValue(TaskItemProgressFillProperty, value); }
        }

        public Brush SummaryItemBarFill
        {
            get { return (Brush)GetValue(SummaryItemBarFillProperty); }
            set { SetValue(SummaryItemBarFillProperty, value); }
        }

        public static readonly DependencyProperty TaskItemBarStrokeProperty = DependencyProperty.Register(
            "TaskItemBarStroke", typeof(Brush), typeof(GanttTaskItemsControl), new PropertyMetadata(null));

        public static readonly DependencyProperty SummaryItemBarStrokeProperty = DependencyProperty.Register(
            "SummaryItemBarStroke", typeof(Brush), typeof(GanttTaskItemsControl), new PropertyMetadata(null));

        public static readonly DependencyProperty TaskItemBarFillProperty = DependencyProperty.Register(
            "TaskItemBarFill", typeof(Brush), typeof(GanttTaskItemsControl), new PropertyMetadata(null));

        public static readonly DependencyProperty TaskItemProgressFillProperty = DependencyProperty.Register(
            "TaskItemProgressFill", typeof(Brush), typeof(GanttTaskItemsControl), new PropertyMetadata(null));

        public static readonly DependencyProperty SummaryItemBarFillProperty = DependencyProperty.Register(
            "SummaryItemBarFill", typeof(Brush), typeof(GanttTaskItemsControl), new PropertyMetadata(null));

        
        #endregion
        
        #region Read only
        /// <summary>
        /// Each read-only flag defaults to false and has no callback, and nothing in this class
        /// reads them.
        /// </summary>
        public bool IsDepLinesReadOnly
        {
            get { return (bool)GetValue(IsDepLinesReadOnlyProperty); }
            set { SetValue(IsDepLinesReadOnlyProperty, value); }
        }

        public bool IsEffortReadOnly
        {
            get { return (bool)GetValue(IsEffortReadOnlyProperty); }
            set { SetValue(IsEffortReadOnlyProperty, value); }
        }

        public bool IsProgressPercentReadOnly
        {
            get { return (bool)GetValue(IsProgressPercentReadOnlyProperty); }
            set { SetValue(IsProgressPercentReadOnlyProperty, value); }
        }

        public bool IsStartTimesReadOnly
        {
            get { return (bool)GetValue(IsStartTimesReadOnlyProperty); }
            set { SetValue(IsStartTimesReadOnlyProperty, value); }
        }

        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        public static readonly DependencyProperty IsDepLinesReadOnlyProperty = DependencyProperty.Register(
            "IsDepLinesReadOnly", typeof(bool), typeof(GanttTaskItemsControl), new PropertyMetadata(false));
            
        public static readonly DependencyProperty IsEffortReadOnlyProperty = DependencyProperty.Register(
            "IsEffortReadOnly", typeof(bool), typeof(GanttTaskItemsControl), new PropertyMetadata(false));

        public static readonly DependencyProperty IsProgressPercentReadOnlyProperty = DependencyProperty.Register(
            "IsProgressPercentReadOnly", typeof(bool), typeof(GanttTaskItemsControl), new PropertyMetadata(false));

        public static readonly DependencyProperty IsStartTimesReadOnlyProperty = DependencyProperty.Register(
            "IsStartTimesReadOnly", typeof(bool), typeof(GanttTaskItemsControl), new PropertyMetadata(false));

        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register(
            "IsReadOnly", typeof(bool), typeof(GanttTaskItemsControl), new PropertyMetadata(false));
        #endregion 

        #region Overrides

        /// <summary>
        /// The search starts from this control. A null result is not cached, so each read searches
        /// again until a GanttChart is found.
        /// </summary>
        protected internal GanttChart GanttChart
        {
            get
            {
                if (_gchart == null)
                {
                    _gchart = this.FindAncestor<GanttChart>();
                }
                return _gchart;
            }
        }

        /// <summary>
        /// Each new container is a GanttTaskItemBar built with this control as its parent.
        /// OnLoadingRow runs before the container is returned, so handlers see the row before the
        /// items control prepares it for an item. A GanttChart ancestor must exist at this point.
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride()
        {
            var container = new GanttTaskItemBar(this);
            GanttChart.OnLoadingRow(new GanttChartRowEventArgs(container));
            return container;
        }

        /// <summary>
        /// Release runs in this order: base cleanup, Dispose, ClearBindings, and only then
        /// OnUnloadingRow, so handlers receive a row on which ClearBindings has already run. The
        /// cast holds because each container was either built in GetContainerForItemOverride or was
        /// an item that is itself a GanttTaskItemBar.
        /// </summary>
        protected override void ClearContainerForItemOverride(DependencyObject element, object item)
        {
            base.ClearContainerForItemOverride(element, item);
            var row = (GanttTaskItemBar)element;
            row.Dispose();
            row.ClearBindings();
            GanttChart.OnUnloadingRow(new GanttChartRowEventArgs(row));
        }

        /// <summary>
        /// An item that is already a GanttTaskItemBar serves as its own container, so no new bar is
        /// built for it and OnLoadingRow is not raised.
        /// </summary>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            if (item is GanttTaskItemBar)
                return true;
            return false;
        }

        #endregion Overrides
    }
}
