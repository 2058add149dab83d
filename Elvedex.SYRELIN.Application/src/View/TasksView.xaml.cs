using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Elvedex.SYRELIN.Application.Navigation;
using Elvedex.SYRELIN.Application.View.Extensions;
using Elvedex.SYRELIN.Application.ViewModel;
using Elvedex.SYRELIN.GanttControl.Tools;

namespace Elvedex.SYRELIN.Application.View
{
    /// <summary>
    /// Работы всех планов: гантт, которым управляет модель списка работ (группировка, сортировка,
    /// фильтры, переход к работе в плане).
    /// </summary>
    public partial class TasksView : Page, ISyrelinPage, IDisposable
    {
        public TasksView()
        {
            InitializeComponent();
        }

        private TasksViewModel ViewModel => DataContext as TasksViewModel;

        public NavigationTargetViewModel GetViewModel()
        {
            return ViewModel;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (ViewModel != null)
            {
                ViewModel.GC = gantt;
                // The works reach the gantt only once it is known to the model.
                ViewModel.ClickGrouping(ViewModel.GroupType);
            }
        }

        private void OnGanttSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ViewModel != null)
            {
                ViewModel.SelectedActivity = gantt.SelectedActivity;
            }
        }

        /// <summary>
        /// The table's columns (ID, name, start, end, effort, progress, resources, in the order of
        /// 006's template) sort by their PlanColumnType through the model, which orders the
        /// chart's rows with them.
        /// </summary>
        private void OnGanttTemplateApplied(object sender, EventArgs e)
        {
            PlanColumnType[] columnTypes =
            {
                PlanColumnType.Number, PlanColumnType.Task, PlanColumnType.StartTime, PlanColumnType.EndTime,
                PlanColumnType.Effort, PlanColumnType.Progress, PlanColumnType.Resource
            };
            for (int i = 0; i < columnTypes.Length; i++)
            {
                gantt.GanttTable.Columns[i].SetPlanColumnType(columnTypes[i]);
            }
            gantt.GanttTable.Sorting += OnGanttTableSorting;
        }

        /// <summary>
        /// The table does not sort its own rows: that would leave the chart in the old order.
        /// </summary>
        private void OnGanttTableSorting(object sender, DataGridSortingEventArgs e)
        {
            e.Handled = true;
            ViewModel?.Sort(e.Column);
        }

        /// <summary>
        /// A double click opens the plan of the chosen work at that work.
        /// </summary>
        private void OnGanttMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            WorkViewModel work = ViewModel?.Tasks.FirstOrDefault(task => task.TaskID == gantt.SelectedActivity?.ID);
            if (work != null && ViewModel.NavigationCommand.CanExecute(work))
            {
                ViewModel.NavigationCommand.Execute(work);
            }
        }

        public void Dispose()
        {
            ViewModel?.Dispose();
            DataContext = null;
        }
    }
}
