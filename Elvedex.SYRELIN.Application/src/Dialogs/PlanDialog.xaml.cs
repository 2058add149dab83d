using System;
using System.Threading.Tasks;
using System.Windows;
using Elvedex.SYRELIN.Application.ViewModel;

namespace Elvedex.SYRELIN.Application.Dialogs
{
    /// <summary>
    /// Новый план или шаблон: имя, сроки и (для плана по плану или шаблону) исходный план.
    /// DialogRunningTask завершается данными плана при подтверждении и null при отказе.
    /// </summary>
    public partial class PlanDialog
    {
        private readonly PlanMainData _data;
        private readonly TaskCompletionSource<PlanMainData> _result = new TaskCompletionSource<PlanMainData>();

        public PlanDialog(PlanMainData data)
        {
            InitializeComponent();
            _data = data;
            DataContext = data;
            BasePlansComboBox.Visibility = data.Mode == PlanDialogMode.Simple ? Visibility.Collapsed : Visibility.Visible;
            Loaded += (sender, args) => txtName.Focus();
            Closed += OnClosed;
        }

        public Task<PlanMainData> DialogRunningTask => _result.Task;

        private void OkOnClick(object sender, RoutedEventArgs e)
        {
            // Без имени, или без исходного плана там, где он нужен, план не создаётся.
            if (string.IsNullOrWhiteSpace(_data.Name) || (_data.Mode != PlanDialogMode.Simple && _data.SelectedBasePlan == null))
            {
                return;
            }

            DialogResult = true;
        }

        private void OnClosed(object sender, EventArgs e)
        {
            _result.TrySetResult(DialogResult == true ? _data : null);
        }
    }
}
