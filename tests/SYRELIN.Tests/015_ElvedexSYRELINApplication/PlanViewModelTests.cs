using System;
using System.Threading.Tasks;
using Elvedex.SYRELIN.Application.ViewModel;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.Data.Models.PlanAttributes;
using Elvedex.SYRELIN.DatabaseCache;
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
        private static async Task<(PilotServices pilot, PlanViewModel editor)> OpenAsync()
        {
            var pilot = await PilotServices.CreateAsync();
            ShortPlanViewModel shortPlan = await ShortPlanViewModelWorksTests.OpenAsync(pilot, "Design");
            return (pilot, await PlanViewModel.CreateAsync(shortPlan, false, pilot.Services));
        }

        /// <summary>
        /// Job 3.6: a project chosen in the plan properties dialog goes into the plan and into the
        /// attributes that saving writes to the plan object.
        /// </summary>
        [Fact]
        public async Task PlanSettingsWriteTheProjectIntoThePlansAttributes()
        {
            var (_, editor) = await OpenAsync();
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
            var (pilot, editor) = await OpenAsync();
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
