/*
 * Reloads a ShortPlanViewModel, first from a stored backup when asked and allowed, and otherwise
 * from the plan service. If the service no longer has the plan, a warning is shown and the plan is
 * removed from PlanListViewModel.ActualPlans. After a load from the service, the plan's calendar
 * is reset to the default schedule without a resource pool; a backup restore skips that reset.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Elvedex.Common;
using Elvedex.Common.Collection;
using Elvedex.SYRELIN.Application.ViewModel;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Common.Helpers;
using Elvedex.SYRELIN.CommonServices;

namespace Elvedex.SYRELIN.Application.Tools
{
    public static class PlanUpdater
    {
        public static async Task<bool> UpdatePlanAsync(ShortPlanViewModel currentPlan, bool needCheckBackUp, IPlanService planService, IDataBaseService dataBaseService)
        {
            // Short-circuits, so the backup is checked only when needCheckBackUp is true, and the
            // data source is read only if the backup did not load.
            var updated = needCheckBackUp && await UpdatePlanFromBackUpAsync(currentPlan, planService, dataBaseService);

            return updated || await UpdatePlanFromDataSourceAsync(currentPlan, planService);
        }

        private static async Task<bool> UpdatePlanFromDataSourceAsync(ShortPlanViewModel currentPlan, IPlanService planService)
        {
            var plan = await planService.GetPlanAsync(currentPlan.Model.SaveId);
            if (plan == null)
            {
                ShowDeletedPlanWarningMessage(currentPlan.PlanName);
                PlanListViewModel.ActualPlans.Remove(currentPlan);

                return false;
            }
            plan.FixIndentLevel();

            await currentPlan.LoadProjectAsync(plan);
            // This flag is set only on the data-source path, not after a backup restore.
            currentPlan.IsProcessedAfterLoading = true;
            DisableCalendarAndResourcesSetting(currentPlan);

            return true;
        }

        public static async Task<bool> UpdatePlanFromBackUpAsync(ShortPlanViewModel sourcePlan, IPlanService planService, IDataBaseService dataBaseService)
        {
            // Without a backup, it returns false without changing anything.
            if (!PlanBackupManager.Exists(sourcePlan.Model.SaveId, dataBaseService))
            {
                return false;
            }
            // The backup is deleted whenever it cannot be used, either because the plan may not be
            // restored or because the restore returned null; a successful restore keeps it.
            if (CanRestoreFromBackup(sourcePlan))
            {
                var restoredPlan = await PlanBackupManager.RestorePlanAsync(planService, dataBaseService, sourcePlan.Model.SaveId);
                if (restoredPlan == null)
                {
                    PlanBackupManager.DeleteBackup(sourcePlan.Model.SaveId, dataBaseService);

                    return false;
                }

                await sourcePlan.LoadProjectAsync(restoredPlan);

                return true;
            }
            PlanBackupManager.DeleteBackup(sourcePlan.Model.SaveId, dataBaseService);

            return false;
        }

        /// <summary>
        /// A restore is allowed only when the plan itself or at least one of its task items can be
        /// modified, and the plan state allows editing.
        /// </summary>
        private static bool CanRestoreFromBackup(ShortPlanViewModel plan)
        {
            return (plan.CanBeModified ||
                    plan.TaskItems.Any(taskItem => taskItem.CanBeModified)) &&
                   plan.IsEditableByPlanState;
        }

        public static void ShowDeletedPlanWarningMessage(string planName)
        {
            // The message reads as a first part, the plan name in quotes, then a second part; the
            // first part is obtained from ResourceHelper.PlanToProject, given two localized
            // strings.
            MessageBox.Show(string.Format(@"{0} ""{1}"", {2}",
                ResourceHelper.PlanToProject(
                    Ru.SYRELIN.Localization.Properties.Resources.DeletedPlanWarningMessagePart1,
                    Ru.SYRELIN.Localization.Properties.Resources.DeletedPlanWarningMessagePart1Network), planName,
                Ru.SYRELIN.Localization.Properties.Resources.DeletedPlanWarningMessagePart2),
                Ru.SYRELIN.Localization.Properties.Resources.Warning, MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }

        public static void DisableCalendarAndResourcesSettings(ObservableCollection<ShortPlanViewModel> shortPlans)
        {
            foreach (var shortPlan in shortPlans)
            {
                DisableCalendarAndResourcesSetting(shortPlan);
            }
        }

        public static void DisableCalendarAndResourcesSetting(ShortPlanViewModel shortPlan)
        {
            if (shortPlan.Calendar != null)
            {
                shortPlan.Calendar.UseResourcesPool = false;
                shortPlan.Calendar.IsDefaultShedule = true;
                // Assigns a new empty list; the previous list object is not modified.
                shortPlan.Calendar.ResourceShedules = new System.Collections.Generic.List<Elvedex.SYRELIN.Data.Models.Shedule.ResourcePlanShedule>();
            }
        }
    }
}
