using Elvedex.SYRELIN.WpfTools.Commands;

namespace Elvedex.SYRELIN.Application.View.TaskDashBoard
{
    /// <summary>
    /// Navigation за трудоемкость
    /// </summary>
    public interface IEffortNavigation
    {
        /// <summary>
        /// Навигация активна
        /// </summary>
        bool IsActiveLink { get; }

        /// <summary>
        /// Наименование
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Команда навигации
        /// </summary>
        AsyncRelayCommand NavigationCommand { get; }
    }
}
