/*
 * Tests the task menus of the `TaskJournal` and `Integrator` plug-ins against a simulated Pilot
 * client, and saves the journal dialog's rows through the private static `SaveTaskJournalAsync`,
 * reached by reflection. The save test reads `ResourceCache.CurrentUserInfo`, so the class joins
 * the `ResourceCache` collection that serialises tests using the static cache.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Ascon.Pilot.SDK;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.DatabaseCache;
using Elvedex.SYRELIN.PilotICE.Common.Dialogs;
using Elvedex.SYRELIN.PilotICE.Common.Plugins;
using Ru.SYRELIN.Localization.Properties;
using SYRELIN.Tests.PilotIceServices;
using Xunit;
using PilotHost;
using IntegratorMenu = Elvedex.SYRELIN.PilotICE.Integrator.Plugins.SyrelinPluginTaskJournalMenu;
using TaskJournalMenu = Elvedex.SYRELIN.PilotICE.TaskJournal.Plugins.SyrelinPluginTaskJournalMenu;
using TaskJournalRecordViewModel = Elvedex.SYRELIN.Application.ViewModel.TaskJournalViewModels.TaskJournalRecordViewModel;

namespace SYRELIN.Tests.PilotIceCommon
{
    /// <summary>
    /// The task menus that the plug-ins export on PluginTaskJournalMenu.
    /// </summary>
    [Collection(nameof(ResourceCache))]
    public class PluginTaskJournalMenuTests
    {
        /// <summary>
        /// For one selected task the journal item stands once however many plug-ins build the
        /// menu, and the integrator adds "select work" after it; for no or several tasks nothing.
        /// </summary>
        [Fact]
        public void ItemsAreOfferedForOneSelectedTask()
        {
            // A simulated client. Two tasks of type `task_simple` are created under the global
            // root and applied before any menu is built.
            var client = new PilotConfiguration().Client;
            var taskType = client.Types.Single(t => t.Name == "task_simple");
            var first = client.Modifier.Create(SystemObjectIds.RootObjectId, taskType).DataObject;
            var second = client.Modifier.Create(SystemObjectIds.RootObjectId, taskType).DataObject;
            client.Modifier.Apply();
            // Both plug-ins are built from the same client's services.
            var menus = new Elvedex.SYRELIN.PilotICE.Common.Plugins.PluginTaskJournalMenu[]
            {
                new TaskJournalMenu(client.Repository, client.Modifier, client.TabServiceProvider, client.EventAggregator,
                    client.DialogService, client.TaskModifier, client.LicenseManager, client.SearchService, client.FileProvider),
                new IntegratorMenu(client.Repository, client.Modifier, client.TabServiceProvider, client.EventAggregator,
                    client.DialogService, client.TaskModifier, client.LicenseManager, client.SearchService, client.FileProvider)
            };

            var one = new MenuBuilder();
            // Both menus write into one builder, so the check below shows the journal item is not
            // added twice.
            foreach (var menu in menus)
            {
                menu.Build(one, new TasksViewContext2(new[] { first }));
            }
            var linked = new MenuBuilder();
            // In the linked-tasks view only the journal menu is built.
            menus[0].Build(linked, new LinkedTasksContext2(new[] { first }));
            var two = new MenuBuilder();
            menus[1].Build(two, new TasksViewContext2(new[] { first, second }));

            // Item names are compared exactly as the plug-ins spell them.
            Assert.Equal(new[] { "SYRELINTaslJournal", "OpenLinkedPlan" }, one.ItemNames);
            // The headers come from the localisation resources.
            Assert.Equal(new[] { Resources.TaskJournal, Resources.SelectWork }, one.Items.Select(i => i.Header));
            Assert.Equal(new[] { "SYRELINTaslJournal" }, linked.ItemNames);
            Assert.Empty(two.ItemNames);
        }

        /// <summary>
        /// Rows added, changed and removed in the journal dialog are saved by the menu under
        /// the task and plan it opened, so the task's journal reads them back.
        /// </summary>
        [Fact]
        public async Task JournalRecordsOfTheDialogAreSavedForTheTask()
        {
            var services = await PilotServices.CreateAsync();
            var taskService = services.Get<ITaskService>();
            var planId = Guid.NewGuid();
            var given = await taskService.GiveTaskAsync("Survey", null, new ResourceId(services.Engineer.Id, ResourceRole.Resource),
                new DateTime(2024, 3, 29), null, 16, TaskReportType.RealHoursReport, planId.ToString(), Guid.NewGuid());
            var task = await taskService.GetTaskInfoAsync(given.Id);
            var dataSource = services.Get<ITaskJournalDataSource>();
            // The menu's own steps around the dialog, which is WPF.
            async Task<TaskJournalDialogViewModel> OpenAsync() => new TaskJournalDialogViewModel(task.Subject,
                await dataSource.GetTaskJournalAsync(task.Id, CancellationToken.None), ResourceCache.CurrentUserInfo, task);
            // `Invoke` returns the method's `Task` as an object, which is cast so the caller can
            // await it.
            Task SaveAsync(TaskJournalDialogViewModel dialog) => (Task)typeof(PluginTaskJournalMenu)
                .GetMethod("SaveTaskJournalAsync", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { dataSource, task, dialog });

            var dialog = await OpenAsync();
            // Two new rows of 6 and 2 hours, which sum to the 8 hours expected below.
            dialog.TaskJournalViewModel.TaskJournalRecords.Add(new TaskJournalRecordViewModel { RecordDate = new DateTime(2024, 3, 5), RealEffortHours = 6, Description = "Site visit" });
            dialog.TaskJournalViewModel.TaskJournalRecords.Add(new TaskJournalRecordViewModel { RecordDate = new DateTime(2024, 3, 6), RealEffortHours = 2, Description = "Report" });
            await SaveAsync(dialog);

            var journal = await dataSource.GetTaskJournalAsync(task.Id, CancellationToken.None);
            // Sorted by description, because the order in which the journal returns rows is not
            // checked.
            Assert.Equal(new[] { "Report", "Site visit" }, journal.TaskJournalRecords.Select(r => r.Description).OrderBy(d => d));
            // Each saved row carries the plan id that was passed as a string when the task was
            // given.
            Assert.All(journal.TaskJournalRecords, r => Assert.Equal(planId, r.PlanId.Value));
            Assert.Equal(8, journal.TaskRealEffortHours);
            Assert.Equal(50, journal.TaskComplitePercent);

            // The dialog is reopened from the saved journal, so the second save removes one stored
            // row and edits the other.
            dialog = await OpenAsync();
            var records = dialog.TaskJournalViewModel.TaskJournalRecords;
            records.Remove(records.Single(r => r.Description == "Report"));
            records.Single().Description = "Site visit and survey";
            await SaveAsync(dialog);

            journal = await dataSource.GetTaskJournalAsync(task.Id, CancellationToken.None);
            // The removal and the edit were both saved, leaving one row with the new description.
            Assert.Equal("Site visit and survey", Assert.Single(journal.TaskJournalRecords).Description);
        }
    }
}
