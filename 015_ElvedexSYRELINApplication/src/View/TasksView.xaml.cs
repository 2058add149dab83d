using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Elvedex.SYRELIN.Application.Navigation;
using Elvedex.SYRELIN.Application.ViewModel;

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
