using System.Windows.Input;
using Elvedex.SYRELIN.WpfTools.Commands;

namespace Elvedex.SYRELIN.Application.ViewModel.TaskDashBoard
{
    /// <summary>
    /// One tab of the task window: its command and whether it is the tab shown first. A tab whose
    /// view is shown cannot be selected again, so selecting another tab re-queries every tab's
    /// CanExecute.
    /// </summary>
    public class TabNavigationViewModel : BaseViewModel
    {
        public TabNavigationViewModel(bool isSelected, CommandViewModel command)
        {
            IsSelected = isSelected;
            Command = command;
        }

        public bool IsSelected { get; }

        public CommandViewModel Command { get; }

        public string DisplayName => Command?.DisplayName;

        public ICommand NavigationCommand => Command?.Command;

        public void RaiseCanExecuteChanged()
        {
            (Command?.Command as AsyncRelayCommand)?.RaiseCanExecuteChanged();
            (Command?.Command as RelayCommand)?.RaiseCanExecuteChanged();
        }
    }
}
