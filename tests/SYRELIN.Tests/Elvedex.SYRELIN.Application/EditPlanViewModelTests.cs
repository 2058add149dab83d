using System;
using System.Threading.Tasks;
using Elvedex.SYRELIN.Application.ViewModel;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.DatabaseCache;
using Microsoft.Extensions.DependencyInjection;
using SYRELIN.Tests.DatabaseCache;
using SYRELIN.Tests.PilotIceServices;
using Xunit;

namespace SYRELIN.Tests.ElvedexSYRELINApplication
{
    /// <summary>
    /// The plan properties dialog's model over the plan's main data.
    /// </summary>
    [Collection(nameof(ResourceCache))]
    public class EditPlanViewModelTests
    {
        /// <summary>
        /// What the dialog edits (name, responsible, initiator, dictionary-only works,
        /// report type, effort, a payment) is written into the plan when the dialog's data is set
        /// back; a payment added raises the paid cost at once.
        /// </summary>
        [Fact]
        public async Task DialogEditsAreWrittenIntoThePlan()
        {
            ShortPlanViewModel plan = await ShortPlanViewModelTests.PlanAsync(PlanState.Planned);
            PlanMainData data = await plan.GetPlanMainDataAsync();
            var dialog = new EditPlanViewModel(data, plan, new ServiceCollection().BuildServiceProvider(), false);
            Resource employee = Assert.Single(dialog.Resources, r => r.ResourceId == UserServiceDouble.Employee.ResourceId);

            dialog.Name = "Bridge";
            dialog.Responsible = employee;
            dialog.Iniciator = employee;
            dialog.TaskType = TaskType.FromDictionary;
            dialog.TaskReportType = TaskReportType.RealHoursReport;
            dialog.BaseEffort = 120;
            dialog.Payments.Payments.Add(new Payment { Amount = 500 });
            await plan.SetPlanMainDataAsync(data);

            Assert.Equal(500, dialog.PaidCost);
            Assert.Equal("Bridge", plan.PlanName);
            Assert.Equal(employee.ResourceId, plan.Model.ResponsibleId);
            Assert.Equal(employee.ResourceId, plan.Model.PlanInfo.IniciatorId);
            Assert.True(plan.IsDisableAddTask);
            Assert.Equal(TaskReportType.RealHoursReport, plan.TaskReportType);
            Assert.Equal(120, plan.Model.BaseEffort);
            Assert.Equal(500, Assert.Single(plan.Model.Payments).Amount);
        }

        /// <summary>
        /// A dictionary-only plan opens as such; an initiator the cache does not know shows as
        /// none and is kept when the dialog is confirmed.
        /// </summary>
        [Fact]
        public async Task UnknownInitiatorIsKeptAndTaskTypeFollowsThePlan()
        {
            var stranger = new ResourceId(99, ResourceRole.Resource);
            ShortPlanViewModel plan = await ShortPlanViewModelTests.PlanAsync(PlanState.Planned, p =>
            {
                p.PlanInfo.IniciatorId = stranger;
                p.IsDisableAddTask = true;
            });
            PlanMainData data = await plan.GetPlanMainDataAsync();

            Assert.Null(data.Iniciator);
            Assert.Equal(TaskType.FromDictionary, data.TaskType);
            data.TaskType = TaskType.All;
            await plan.SetPlanMainDataAsync(data);

            Assert.Equal(stranger, plan.Model.PlanInfo.IniciatorId);
            Assert.False(plan.IsDisableAddTask);
        }

        /// <summary>
        /// The plan list and a reload read the plan's settings from the Pilot object's attributes,
        /// not from its XML: on saving, the settings changed since loading are written there too,
        /// as the plan list's properties command saves them, the project chosen included.
        /// </summary>
        [Fact]
        public async Task SavedSettingsReachThePlanObjectsAttributes()
        {
            var pilot = await PilotServices.CreateAsync();
            var planService = pilot.Get<IPlanService>();
            var plan = new Plan { ProjectName = "Bridge", AutorId = new ResourceId(pilot.Admin.Id, ResourceRole.Resource), State = PlanState.Planned };
            await planService.CreatePlanAsync(plan);
            Plan loaded = await planService.GetPlanAsync(plan.SaveId);
            ShortPlanViewModel shortPlan = await ShortPlanViewModel.CreateAsync(loaded, pilot.Services);
            PlanMainData data = await shortPlan.GetPlanMainDataAsync();
            data.Name = "Bridge, stage 2";
            data.TaskType = TaskType.FromDictionary;
            data.PlannedCost = 1000;
            data.Project = new ProjectViewModel(new Project(new Id(Guid.NewGuid()), "Bridges"), null);
            await shortPlan.SetPlanMainDataAsync(data);
            shortPlan.SetProjectInfo();

            Transaction transaction = planService.CheckPlanOut(loaded);
            await planService.SavePlanAsync(loaded, transaction);
            await planService.UpdatePlanAttributesAsync(transaction, loaded, loaded.PlanInfo.GetSettingsAttributeForSave());
            planService.CheckPlanIn(transaction);

            PlanInfo info = Assert.Single(await planService.GetPlansInfosAsync(PlanServiceFolder.Actual));
            Assert.Equal("Bridge, stage 2", info.Name);
            Assert.True(info.IsDictionaryAdding);
            Assert.Equal(1000, info.PlannedCost);
            Assert.Equal(data.Project.Id, info.ProjectId);
        }
    }
}
