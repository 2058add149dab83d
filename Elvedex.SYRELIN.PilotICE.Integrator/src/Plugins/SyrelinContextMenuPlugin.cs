/*
 * Adds a go-to-plan item to the objects view context menu when exactly one project object is
 * selected. Clicking it opens the linked SYRELIN plan. Build and OnMenuItemClick repeat the same
 * selection and project checks. The click path runs GoToPlanAsync, which opens the SYRELIN tab,
 * and then OnOpenPlanAsync on the plan list's UI dispatcher. OnOpenPlanAsync loads the plan,
 * checks the current user's access, switches the plan list to the matching state and navigates to
 * a new PlanViewModel.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using Ascon.Pilot.SDK;
using Ascon.Pilot.SDK.Menu;
using Microsoft.Extensions.DependencyInjection;
using Elvedex.SYRELIN.Application;
using Elvedex.SYRELIN.Application.Interfaces;
using Elvedex.SYRELIN.Application.Navigation;
using Elvedex.SYRELIN.Application.ViewModel;
using Elvedex.SYRELIN.Common.Helpers;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.PilotIce.Services;
using Elvedex.SYRELIN.DatabaseCache;
using Ru.SYRELIN.Localization.Properties;

namespace Elvedex.SYRELIN.PilotICE.Integrator.Plugins
{
    /// <summary>
    /// Exported through MEF as IMenu&lt;ObjectsViewContext&gt;, so the host finds it and uses it to
    /// build the objects view context menu.
    /// </summary>
    [Export(typeof(IMenu<ObjectsViewContext>))]
    public class SyrelinContextMenuPlugin : IMenu<ObjectsViewContext>
    {
        /// <summary>
        /// This name links Build and OnMenuItemClick; the click handler ignores clicks on any other
        /// item name.
        /// </summary>
        private const string SyrelinProjectLinkMenuItem = "SyrelinProjectLinkMenuItem";

        public void Build(IMenuBuilder builder, ObjectsViewContext context)
        {
            var selectedItems = context.SelectedObjects.ToList();
            var itemNames = builder.ItemNames.ToList();
            // This is the index of the last existing item, or 0 when there are none. For example,
            // with three items it is 2, and the pre-increment below adds the new item at 3.
            int itemsCount = itemNames.Any() ? itemNames.Count - 1 : 0;

            // No item is added when no objects or several objects are selected.
            if (selectedItems.Count != 1)
            {
                return;
            }

            var selectedItem = selectedItems.Single();

            // Пункт для объекта Project
            if (selectedItem.Type.IsProject)
            {
                builder.AddItem(SyrelinProjectLinkMenuItem, ++itemsCount)
                    .WithHeader(Resources.GoToPlan);
            }
        }
        public async void OnMenuItemClick(string name, ObjectsViewContext context)
        {
            if (SyrelinProjectLinkMenuItem != name)
            {
                return;
            }

            var selectedItems = context.SelectedObjects.ToList();
            if (selectedItems.Count != 1)
            {
                return;
            }

            var selectedItem = selectedItems.Single();

            if (!selectedItem.Type.IsProject)
            {
                return;
            }

            await GoToPlanAsync(selectedItem.Id);
        }

        private async Task GoToPlanAsync(Guid projectId)
        {
            // Without the main plugin instance no tab can be opened, so the click does nothing.
            if (SyrelinPlugin.Instance == null)
            {
                return;
            }

            // Opens or creates the SYRELIN tab first, so that NavigationManager has a plan list and
            // services.
            await SyrelinPlugin.Instance.CreateSyrelinView(Constants.PluginCommand);

            // открываем вкладку запуск вью на левой панели
            NavigationManager.Instance.PlanListView.UiDispatcher.Invoke(() =>
            {
                // OnOpenPlanAsync is async void, so Invoke returns once the call reaches its first
                // pending await, and the rest continues on the UI dispatcher.
                OnOpenPlanAsync(projectId);
            });

        }

        private async void OnOpenPlanAsync(Guid projectId)
        {
            // These services come from the tab that GoToPlanAsync has just opened or created.
            var serviceProvider = NavigationManager.Instance.Services;

            var progressBarService = serviceProvider.GetService<IGlobalProgressBarService>();
            try
            {
                // The finally block stops the bar on every path, including the early returns and
                // exceptions.
                progressBarService.Start();
                var messageService = serviceProvider.GetService<IMessageBoxService>();

                var plan = await PilotIceServiceInitializer.GetPlanService(serviceProvider).GetPlanByProjectIdAsync(projectId);
                if (plan == null)
                {
                    progressBarService.Stop();
                    messageService.ShowWarning(
                        Resources.Warning,
                        Resources.PlanForProjectNotFound);
                    return;
                }

                var shortPlan = await ShortPlanViewModel.CreateAsync(plan, serviceProvider);
                var planState = GetPlanState(plan);

                // A null view model counts as denied, so the plan opens only when access is
                // confirmed.
                if (shortPlan?.IsDeniedFor(ResourceCache.CurrentUserId) ?? true)
                {
                    progressBarService.Stop();
                    messageService.ShowWarning(
                        Resources.Warning,
                        ResourceHelper.PlanToProject(Resources.AccessPlanDenied, Resources.AccessPlanDeniedNetwork));
                    return;
                }
                // The plan list is switched to the plan's state first, and the PlanViewModel below
                // receives that same list and state.
                await NavigationManager.Instance.NavigatePlanListAsync(planState);

                NavigationManager.Instance.PlanList.UpdateChangePlanStateCommand(shortPlan);

                var planVm = await PlanViewModel.CreateAsync(
                    shortPlan,
                    true,
                    NavigationManager.Instance.PlanList,
                    planState,
                    NavigationManager.Instance.Services);
                await NavigationManager.Instance.NavigateAsync(
                    planVm,
                    NavigationManager.Instance.GetCurrentPageViewModel() is PlanViewModel);
            }
            catch (Exception e)
            {
                progressBarService.Stop();
                // The exception is rethrown after the bar stops; because the method is async void,
                // it is raised on the UI dispatcher's context.
                throw;
            }
            finally
            {
                progressBarService.Stop();
            }

        }

        /// <summary>
        /// The order matters: a deleted plan reports Deleted whatever its state, and only Archived
        /// differs from Plans, which lists the finished plans too.
        /// </summary>
        private PlanListNavigationState GetPlanState(Plan plan)
        {
            if (plan.IsDeleted)
            {
                return PlanListNavigationState.Deleted;
            }

            if (plan.State == PlanState.Archived)
            {
                return PlanListNavigationState.Arhived;
            }

            return PlanListNavigationState.Plans;
        }
    }
}
