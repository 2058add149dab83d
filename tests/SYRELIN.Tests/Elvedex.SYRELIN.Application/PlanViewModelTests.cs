using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Elvedex.SYRELIN.Application.Navigation;
using Elvedex.SYRELIN.Application.Tools;
using Elvedex.SYRELIN.Application.ViewModel;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.Data.Models.PlanAttributes;
using Elvedex.SYRELIN.DatabaseCache;
using Elvedex.SYRELIN.GanttControl.Interfaces;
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
        /// SaveProjectAsync names MessageBox (WPF), so its part that loads no WPF type runs: the works are taken back
        /// from the gantt, then the plan is saved; gives the works as stored.
        /// </summary>
        private static async Task<(string, int)[]> SaveAsync(PilotServices pilot, PlanViewModel editor)
        {
            var planService = pilot.Get<IPlanService>();
            await (Task)typeof(PlanViewModel).GetMethod("UpdateTasksInDataBaseAsync", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(editor, null);
            editor.PlanInfo.SynchTaskItems();
            Transaction transaction = planService.CheckPlanOut(editor.PlanInfo.Model);
            Assert.True(await planService.SavePlanAsync(editor.PlanInfo.Model, transaction));
            planService.CheckPlanIn(transaction);
            Plan saved = await planService.GetPlanAsync(editor.PlanInfo.SaveId);
            return saved.TaskItems.Select(work => (work.TaskName, work.IndentLevel)).ToArray();
        }

        /// <summary>
        /// The editor's tree under its project row, a name and the level of each work.
        /// </summary>
        private static (string, int)[] Tree(PlanViewModel editor)
        {
            IPlanActivity project = editor.GanttModel.ProjectActivity;
            Assert.Equal(editor.PlanInfo.PlanName, project.Title);
            return editor.GanttModel.AllActivities.Where(activity => activity != project).Select(activity => (activity.Title, activity.IndentLevel)).ToArray();
        }

        /// <summary>
        /// The editor shows the plan's works under the plan's project row; saved without a change, the
        /// works keep their levels and are numbered in order, and the plan opens again with the same tree.
        /// </summary>
        [Fact]
        public async Task SavedPlanOpensAgainWithTheSameTree()
        {
            var (pilot, editor) = await OpenAsync("Survey", "Piling", " Pile cap");

            Assert.Equal(new[] { ("Survey", 0), ("Piling", 0), ("Pile cap", 1) }, await SaveAsync(pilot, editor));
            Plan saved = await pilot.Get<IPlanService>().GetPlanAsync(editor.PlanInfo.SaveId);
            Assert.Equal(new[] { 1, 2, 3 }, saved.TaskItems.Select(work => work.SortOrder));
            Assert.Equal(new[] { 1, 2, 3 }, saved.TaskItems.Select(work => work.TaskId));

            await editor.PlanInfo.LoadProjectAsync(saved);
            PlanViewModel reopened = await PlanViewModel.CreateAsync(editor.PlanInfo, true, null, PlanListNavigationState.Plans, pilot.Services);
            Assert.Equal(new[] { ("Survey", 1), ("Piling", 1), ("Pile cap", 2) }, Tree(reopened));
        }

        /// <summary>
        /// A gantt built again (refresh, save, levelling) disposes the old model, which shares the
        /// gantt resources with every model; the next editor still opens.
        /// </summary>
        [Fact]
        public async Task EditorOpensAfterAnotherEditorsGanttWasBuiltAgain()
        {
            var (pilot, editor) = await OpenAsync("Survey");
            typeof(PlanViewModel).GetMethod("CreateGanttModel", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(editor, null);

            ShortPlanViewModel other = await ShortPlanViewModelWorksTests.OpenAsync(pilot, "Piling");
            PlanViewModel next = await PlanViewModel.CreateAsync(other, true, null, PlanListNavigationState.Plans, pilot.Services);
            Assert.Equal(new[] { ("Piling", 1) }, Tree(next));
        }

        /// <summary>
        /// A plan with a backup opens as PlanUpdater restored it, not as the service holds it; opened again while
        /// the first editor's works stand one level deeper (as a read-only plan is closed, without a save), it shows the
        /// same tree.
        /// </summary>
        [Fact]
        public async Task PlanOpensAsRestoredFromItsBackup()
        {
            var (pilot, editor) = await OpenAsync("Survey", "Piling", " Pile cap");
            ShortPlanViewModel plan = editor.PlanInfo;
            IDataBaseService dataBase = pilot.Get<IDataBaseService>();
            editor.TaskItems.Single(work => work.TaskName == "Survey").TaskName = "Survey rev.B";
            var manager = (PlanBackupManager)typeof(PlanViewModel).GetField("_planBackupManager", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(editor);
            manager.SaveBackup();
            manager.Stop();

            Assert.True(await PlanUpdater.UpdatePlanAsync(plan, true, pilot.Get<IPlanService>(), dataBase));
            PlanBackupManager.DeleteBackup(plan.SaveId, dataBase);
            var expected = new[] { ("Survey rev.B", 1), ("Piling", 1), ("Pile cap", 2) };
            Assert.Equal(expected, Tree(await PlanViewModel.CreateAsync(plan, true, null, PlanListNavigationState.Plans, pilot.Services)));
            Assert.Equal(expected, Tree(await PlanViewModel.CreateAsync(plan, true, null, PlanListNavigationState.Plans, pilot.Services)));
        }

        /// <summary>
        /// The resource-load dialog's editors, built over the plan list's plans, leave the works they share
        /// with the shown editor and the plan's backup alone; the shown editor saves its tree as it is.
        /// </summary>
        [Fact]
        public async Task CountingEditorLeavesTheShownEditorsSaveAlone()
        {
            var (pilot, editor) = await OpenAsync("Survey", "Piling", " Pile cap");
            typeof(PlanViewModel).GetMethod("TakeWorksFromGantt", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(editor, null);

            PlanViewModel counting = await PlanViewModel.CreateAsync(editor.PlanInfo, false, pilot.Services);

            Assert.Equal(new[] { ("Survey", 0), ("Piling", 0), ("Pile cap", 1) }, await SaveAsync(pilot, editor));
            Assert.Null(typeof(PlanViewModel).GetField("_planBackupManager", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(counting));
        }

        /// <summary>
        /// A project chosen in the plan properties dialog goes into the plan and into the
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
        /// The editor shown on the plan lists its user among the plan's active users, and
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
