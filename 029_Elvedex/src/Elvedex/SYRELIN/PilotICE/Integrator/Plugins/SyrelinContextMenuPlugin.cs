/*
 * Adds a "go to plan" item to the Pilot objects-view context menu and, when it is clicked, opens
 * the SYRELIN plan that belongs to the selected project. Build offers the item only for a single
 * selected project, and OnMenuItemClick checks the same conditions again before acting. Opening
 * the plan first awaits the SYRELIN plugin's button handler, then moves to the plan list view's UI
 * dispatcher. There it loads the plan, checks access, shows the plan list filtered by the plan's
 * state, and navigates to the plan page. A global progress bar runs during this work.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using Ascon.Pilot.SDK;
using Ascon.Pilot.SDK.Menu;
using Microsoft.Practices.ServiceLocation;
using Elvedex.SYRELIN.Application;
using Elvedex.SYRELIN.Application.Interfaces;
using Elvedex.SYRELIN.Application.Navigation;
using Elvedex.SYRELIN.Application.ViewModel;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.DatabaseCache;
using Elvedex.SYRELIN.PilotIce.Services;
using Ru.SYRELIN.Localization.Properties;

namespace Elvedex.SYRELIN.PilotICE.Integrator.Plugins
{
    /// <summary>
    /// MEF discovers the class through this export as a context menu provider for the objects view.
    /// </summary>
    [Export(typeof(IMenu<ObjectsViewContext>))]
    public class SyrelinContextMenuPlugin : IMenu<ObjectsViewContext>
    {
        /// <summary>
        /// Build registers an item under this name and OnMenuItemClick matches it, so both must use
        /// this constant.
        /// </summary>
        private const string SyrelinProjectLinkMenuItem = nameof(SyrelinProjectLinkMenuItem);

        public void Build(IMenuBuilder builder, ObjectsViewContext context)
        {
            var selectedObjects = context.SelectedObjects.ToList();
            var names = builder.ItemNames.ToList();
            // The pre-increment below places the item after the existing ones: with 3 items, order
            // is 2 and the item goes at 3; with none, it goes at 1.
            var order = names.Any() ? names.Count - 1 : 0;

            if (selectedObjects.Count != 1)
            {
                return;
            }

            var selectedObject = selectedObjects.Single();
            if (selectedObject.Type.IsProject)
            {
                builder.AddItem(SyrelinProjectLinkMenuItem, ++order)
                    .WithHeader(Ru.SYRELIN.Localization.Properties.Resources.GoToPlan);
            }
        }

        public async void OnMenuItemClick(string name, ObjectsViewContext context)
        {
            if (name != SyrelinProjectLinkMenuItem)
            {
                return;
            }

            // The selection is checked again from the context given to the click, not from the one
            // given to Build.
            var selectedObjects = context.SelectedObjects.ToList();
            if (selectedObjects.Count == 1)
            {
                var selectedObject = selectedObjects.Single();
                if (selectedObject.Type.IsProject)
                {
                    await GoToPlanAsync(selectedObject.Id);
                }
                return;
            }
        }

        #region Methods

        private async Task GoToPlanAsync(Guid projectId)
        {
            // Nothing happens if the SYRELIN plugin instance has not been created.
            if (SyrelinPlugin.Instance == null)
            {
                return;
            }

            await SyrelinPlugin.Instance.OnButtonClickAsync("SYRELIN");
            // OnOpenPlanAsync is async void, so Invoke returns at its first await rather than when
            // the plan is open.
            NavigationManager.Instanse.PlanListView.UiDispatcher.Invoke(new Action(() => OnOpenPlanAsync(projectId)));
        }

        private async void OnOpenPlanAsync(Guid projectId)
        {
            // Every exit path stops the progress bar. On an exception, both the catch and the
            // finally call Stop.
            var globalProgressBarService = ServiceLocator.Current.GetInstance<IGlobalProgressBarService>();
            try
            {
                globalProgressBarService.Start();
                var messageBoxService =
                        ServiceLocator.Current.GetInstance<IMessageBoxService>();

                var plan = await PilotIce.Services.PilotIceServiceInitializer.GetPlanService().GetPlanByProjectIdAsync(projectId);
                // A project with no plan gets a warning and nothing else. The finally block still
                // runs.
                if (plan == null)
                {
                    globalProgressBarService.Stop();
                    messageBoxService.ShowWarning(Ru.SYRELIN.Localization.Properties.Resources.Warning, Ru.SYRELIN.Localization.Properties.Resources.PlanForProjectNotFound);
                    return;
                }

                ShortPlanViewModel shortPlanViewModel = await ShortPlanViewModel.CreateAsync(plan);
                // A null view model counts as denied, because the null-coalescing operator turns a
                // null result into true.
                if (shortPlanViewModel?.IsDeniedFor(ResourceCache.CurrentUserId) ?? true)
                {
                    globalProgressBarService.Stop();
                    messageBoxService.ShowWarning(Ru.SYRELIN.Localization.Properties.Resources.Warning,
                        Common.Helpers.ResourceHelper.PlanToProject(Ru.SYRELIN.Localization.Properties.Resources.AccessPlanDenied, Ru.SYRELIN.Localization.Properties.Resources.AccessPlanDeniedNetwork));
                    return;
                }

                var planState = GetPlanState(plan);

                // The list is navigated first, so PlanList refers to the refreshed list when the
                // command is updated and when the plan view model is built from it.
                await NavigationManager.Instanse.NavigatePlanListAsync(planState);
                NavigationManager.Instanse.PlanList.UpdateChangePlanStateCommand(shortPlanViewModel);

                var navigationTargetViewModel =
                    await PlanViewModel.CreateAsync(shortPlanViewModel, true, NavigationManager.Instanse.PlanList, planState);
                await
                    NavigationManager.Instanse.NavigateAsync(navigationTargetViewModel,
                        NavigationManager.Instanse.GetCurrentPageViewModel() is PlanViewModel);
            }
            catch (Exception)
            {
                globalProgressBarService.Stop();
                throw;
            }
            finally
            {
                if (globalProgressBarService != null)
                    globalProgressBarService.Stop();
            }
        }

        /// <summary>
        /// A deleted flag wins over state, so a deleted plan that is AtWork maps to RemovedPlans.
        /// States other than AtWork and Agreement map to All.
        /// </summary>
        private PlanListNavigationState GetPlanState(Plan plan)
        {
            if (plan.IsDeleted)
            {
                return PlanListNavigationState.RemovedPlans;
            }

            if (plan.State == PlanState.AtWork)
            {
                return PlanListNavigationState.ActiveOnly;
            }

            if (plan.State == PlanState.Agreement)
            {
                return PlanListNavigationState.OnAgreement;
            }

            return PlanListNavigationState.All;
        }

        #endregion
    }

}
