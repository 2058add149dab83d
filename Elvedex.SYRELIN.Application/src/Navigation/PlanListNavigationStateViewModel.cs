using System;
using System.Threading.Tasks;

namespace Elvedex.SYRELIN.Application.Navigation
{
    /// <summary>
    /// Представление модели состояния навигации для списка планов
    /// </summary>
    public class PlanListNavigationStateViewModel : NavigationStateViewModel
    {
        /// <summary>
        /// Инициализация <see cref="PlanListNavigationStateViewModel"/>
        /// </summary>
        /// <param name="navigationAction">Действие при навигации</param>
        /// <param name="canExecute">Условие проверки возможности навигации</param>
        /// <param name="displayName">Отображаемое имя команды</param>
        /// <param name="selectImagePath">Путь к изображению для выбранной команды</param>
        /// <param name="unSelectImagePath">Путь к изображению для невыбранной команды</param>
        /// <param name="isCurrentState">Состояние команды</param>
        /// <param name="navigaionState">Состояние навигации для перехода в план лист с нужным листом</param>
        public PlanListNavigationStateViewModel(Func<Task> navigationAction,
            Predicate<object> canExecute, string displayName,
            string selectImagePath, string unSelectImagePath, bool isCurrentState,
            PlanListNavigationState navigaionState)
        : base(navigationAction, canExecute, displayName, selectImagePath, unSelectImagePath, isCurrentState: isCurrentState)
        {
            // Fixed after construction. It tells the plan list which list to open for this menu
            // entry.
            NavigaionState = navigaionState;
        }

        /// <summary>
        /// Состояние навигации для перехода в план лист с нужным листом
        /// </summary>
        public PlanListNavigationState NavigaionState { get; private set; }
    }

  
}
