using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Elvedex.SYRELIN.Application.Navigation;
using Elvedex.SYRELIN.Application.View;
using Elvedex.SYRELIN.Application.ViewModel;
using Elvedex.SYRELIN.Data.Models;

namespace Elvedex.SYRELIN.Application.Interfaces
{
    /// <summary>
    /// Сетевая инфраструктура.
    /// </summary>
    public interface INetworkInfrastructureProvider
    {
        /// <summary>
        /// <see cref="ViewModel"/> - есть <see cref="TasksInfoViewModel"/>.
        /// </summary>
        /// <param name="viewModel">ViewModel.</param>
        /// <returns><see langword="true" /> - да; <see langword="false" /> - нет.</returns>
        bool IsTasksInfoViewModel(NavigationTargetViewModel viewModel);

        /// <summary>
        /// <see cref="ViewModel"/> - есть <see cref="ResourceHierarchySettingViewModel"/>.
        /// </summary>
        /// <param name="viewModel">ViewModel.</param>
        /// <returns><see langword="true" /> - да; <see langword="false" /> - нет.</returns>
        bool IsResourceHierarchySettingViewModel(NavigationTargetViewModel viewModel);

        /// <summary>
        /// Создать страницу иерархии конфигурации
        /// </summary>
        /// <param name="viewModel">УНТ на страницу иерархии конфигурации.</param>
        /// <returns>Страница иерархии конфигурации.</returns>
        ISyrelinPage CreateResourceHierarchySettingView(NavigationTargetViewModel viewModel);

        /// <summary>
        /// Создать страницу задач пользователя.
        /// </summary>
        /// <param name="viewModel">УНТ на страницу задач пользователя.</param>
        /// <returns>Страница задач пользователя.</returns>
        ISyrelinPage CreateTasksInfoView(NavigationTargetViewModel viewModel);

        /// <summary>
        /// Создать УНТ страницы иерархии конфигурации.
        /// </summary>
        /// <param name="isConfigurator">Признак конфигуратора.</param>
        /// <returns>УНТ страницы иерархии конфигурации.</returns>
        Task<NavigationTargetViewModel> CreateResourceHierarchySettingViewModelAsync(bool isConfigurator);

        /// <summary>
        /// Создать УНТ страницы задач пользователя.
        /// </summary>
        /// <param name="selectedTaskIdOpt">Идентификатор выделенной задачи.</param>
        /// <returns>УНТ страницы задач пользователя.</returns>
        Task<NavigationTargetViewModel> CreateTasksInfoViewModelAsync(Id? selectedTaskIdOpt = null);

        /// <summary>
        /// Получить список сетевых типов для создания их шаблонов объявления.
        /// </summary>
        /// <returns>Список сетевых типов для создания их шаблонов объявления.</returns>
        List<Type> GetNetworkTypesForDataTemplatesCreation();
    }
}
