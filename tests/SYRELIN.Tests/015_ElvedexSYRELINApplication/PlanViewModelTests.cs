using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Elvedex.SYRELIN.Application.Navigation;
using Elvedex.SYRELIN.Application.ViewModel;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.Data.Models.PlanAttributes;
using Elvedex.SYRELIN.DatabaseCache;
using Elvedex.SYRELIN.GanttControl.Interfaces;
using Elvedex.SYRELIN.GanttControl.Models;
using Elvedex.SYRELIN.WpfTools.Commands;
using SYRELIN.Tests.PilotIceServices;
using Xunit;

namespace SYRELIN.Tests.ElvedexSYRELINApplication
{
    /// <summary>
    /// The plan editor over the services of a Pilot-ICE client, opened on a plan its user may edit.
    /// </summary>
    [Collection(nameof(ResourceCache))]
    public class PlanViewModelTests
    {
        private static async Task<(PilotServices pilot, PlanViewModel editor)> OpenAsync(params string[] works)
        {
            var pilot = await PilotServices.CreateAsync();
            ShortPlanViewModel shortPlan = await ShortPlanViewModelWorksTests.OpenAsync(pilot, works);
            return (pilot, await PlanViewModel.CreateAsync(shortPlan, false, null, PlanListNavigationState.Plans, pilot.Services));
        }

        /// <summary>
        /// Jobs 3.1, 3.5: the editor shows the plan's works under the plan's project row; saved without a change, the
        /// works keep their levels and are numbered in order, and the plan opens again with the same tree.
        /// SaveProjectAsync names MessageBox (WPF), so its part that loads no WPF type runs: the works are taken back
        /// from the gantt, then the plan is saved.
        /// </summary>
        [Fact]
        public async Task SavedPlanOpensAgainWithTheSameTree()
        {
            var (pilot, editor) = await OpenAsync("Survey", "Piling", " Pile cap");
            var planService = pilot.Get<IPlanService>();

            await (Task)typeof(PlanViewModel).GetMethod("UpdateTasksInDataBaseAsync", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(editor, null);
            editor.PlanInfo.SynchTaskItems();
            Transaction transaction = planService.CheckPlanOut(editor.PlanInfo.Model);
            Assert.True(await planService.SavePlanAsync(editor.PlanInfo.Model, transaction));
            planService.CheckPlanIn(transaction);

            Plan saved = await planService.GetPlanAsync(editor.PlanInfo.SaveId);
            Assert.Equal(new[] { ("Survey", 0, 1, 1), ("Piling", 0, 2, 2), ("Pile cap", 1, 3, 3) },
                saved.TaskItems.Select(work => (work.TaskName, work.IndentLevel, work.SortOrder, work.TaskId)));

            PlanViewModel reopened = await PlanViewModel.CreateAsync(editor.PlanInfo, true, null, PlanListNavigationState.Plans, pilot.Services);
            IPlanActivity project = ((BasePlanGantt)reopened.GanttModel).ProjectActivity;
            Assert.Equal(editor.PlanInfo.PlanName, project.Title);
            Assert.Equal(new[] { "Survey", "Piling" }, project.ChildActivities.Select(activity => activity.Title));
            Assert.Equal("Pile cap", Assert.Single(project.ChildActivities[1].ChildActivities).Title);
        }

        /// <summary>
        /// Job 3.6: a project chosen in the plan properties dialog goes into the plan and into the
        /// attributes that saving writes to the plan object.
        /// </summary>
        [Fact]
        public async Task PlanSettingsWriteTheProjectIntoThePlansAttributes()
        {
            var (_, editor) = await OpenAsync("Design");
            var project = new Project(new Id(Guid.NewGuid()), "Bridges");
            editor.SettingPlan += (sender, e) => e.Data.Project = new ProjectViewModel(project, null);

            await ((AsyncRelayCommand)editor.PlanSettingsCommand.Command).ExecuteAsync(null);

            Assert.Equal(project.Id, editor.PlanInfo.Model.ProjectId);
            SyrelinPlanAttributeInfo attribute = Assert.Single(editor.PlanInfo.Model.PlanInfo.GetSettingsAttributeForSave(), a => a.Type == PlanAttributeType.ProjectId);
            Assert.Equal(project.Id.SerializeOpt(), attribute.Value);
        }

        /// <summary>
        /// Job 3.5: the editor shown on the plan lists its user among the plan's active users, and
        /// takes them off when it is closed.
        /// </summary>
        [Fact]
        public async Task EditorListsItsUserAsActiveWhileThePlanIsOpen()
        {
            var (pilot, editor) = await OpenAsync("Design");
            var activeUsers = pilot.Get<IActiveUserService>();

            await editor.OnNavigatedAsync();
            Assert.Equal(ResourceCache.CurrentUserId, Assert.Single(await activeUsers.GetActiveUsersAsync(editor.PlanInfo.Model)).ResourceId);

            editor.Dispose();
            // Dispose does not wait for the removal, which reads and writes the plan object.
            for (int i = 0; i < 100 && (await activeUsers.GetActiveUsersAsync(editor.PlanInfo.Model)).Count > 0; i++)
            {
                await Task.Delay(50);
            }
            Assert.Empty(await activeUsers.GetActiveUsersAsync(editor.PlanInfo.Model));
        }
    }
}
