// Stand-in for Telerik UI for WPF: RadGanttView, the Gantt control that 023's extensions and 015's Gantt views work with.
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls.GanttView;
using Telerik.Windows.Controls.GanttView.Scrolling;
using Telerik.Windows.Controls.Scheduling;

namespace Telerik.Windows.Controls
{
    public class RadGanttView : Control
    {
        public static readonly DependencyProperty TasksSourceProperty =
            DependencyProperty.Register("TasksSource", typeof(IEnumerable), typeof(RadGanttView), new PropertyMetadata(null));

        public RadGanttView()
        {
            Columns = new ObservableCollection<ColumnDefinitionBase>();
            SelectedItems = new ObservableCollection<object>();
            VisibleRange = new VisibleRange();
            ScrollingService = new GanttScrollingService();
            ExportingService = new ExportingService();
        }

        /// <summary>
        /// The table columns, frozen ones included.
        /// </summary>
        public ObservableCollection<ColumnDefinitionBase> Columns { get; }

        public IEnumerable TasksSource
        {
            get { return (IEnumerable)GetValue(TasksSourceProperty); }
            set { SetValue(TasksSourceProperty, value); }
        }

        public object SelectedItem { get; set; }

        public ObservableCollection<object> SelectedItems { get; }

        public VisibleRange VisibleRange { get; set; }

        /// <summary>
        /// Supplies the ranges drawn as special (for example non-working) slots.
        /// </summary>
        public IRangeGenerator SpecialSlotsGenerator { get; set; }

        public GanttScrollingService ScrollingService { get; }

        public ExportingService ExportingService { get; }
    }
}

namespace Telerik.Windows.Controls.GanttView.Scrolling
{
    public enum GanttScrollArea
    {
        GridViewArea,
        TimeLineArea
    }

    /// <summary>
    /// Scroll requests to the view. The stand-in has no scrollable layout, so the requests change nothing.
    /// </summary>
    public class GanttScrollingService
    {
        public void ScrollIntoView(object item)
        {
        }

        public void ScrollToColumn(ColumnDefinitionBase column)
        {
        }

        public void ScrollHorizontalTo(double offset, GanttScrollArea area)
        {
        }
    }
}
