using System;
using System.Windows;
using System.Windows.Controls;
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
            }
        }

        public void Dispose()
        {
            ViewModel?.Dispose();
            DataContext = null;
        }
    }
}
