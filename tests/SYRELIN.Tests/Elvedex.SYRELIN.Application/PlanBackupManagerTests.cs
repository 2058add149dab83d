using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Elvedex.SYRELIN.Application.Navigation;
using Elvedex.SYRELIN.Application.Tools;
using Elvedex.SYRELIN.Application.ViewModel;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.DatabaseCache;
using SYRELIN.Tests.PilotIceServices;
using Xunit;

namespace SYRELIN.Tests.ElvedexSYRELINApplication
{
    /// <summary>
    /// The local backup of a plan open in the editor: kept while there are unsaved changes, with the works as the save
    /// takes them back from the gantt, and read back only for a plan the service still has.
    /// </summary>
    [Collection(nameof(ResourceCache))]
    public class PlanBackupManagerTests
    {
        public class ServicesDouble : DispatchProxy
        {
            public string DataBaseName;
            public Dictionary<string, Plan> Plans = new Dictionary<string, Plan>();

            protected override object Invoke(MethodInfo targetMethod, object[] args)
            {
                switch (targetMethod.Name)
                {
                    case nameof(IDataBaseService.GetDataBaseName):
                        return DataBaseName;
                    case nameof(IPlanService.GetPlanAsync):
                        return Task.FromResult(Plans.TryGetValue((string)args[0], out Plan plan) ? plan : null);
                    default:
                        throw new NotSupportedException(targetMethod.Name);
                }
            }
        }

        /// <summary>
        /// The editor's backup manager writes the works at their stored levels and in the gantt's order: a work added
        /// under the first one, which the editor's list takes at its end, comes back second.
        /// </summary>
        [Fact]
        public async Task BackupIsWrittenOnlyWithChangesAndRestoredForAnExistingPlan()
        {
            var pilot = await PilotServices.CreateAsync();
            IDataBaseService dataBase = pilot.Get<IDataBaseService>();
            ShortPlanViewModel plan = await ShortPlanViewModelWorksTests.OpenAsync(pilot, "Survey", "Piling", " Pile cap");
            PlanViewModel editor = await PlanViewModel.CreateAsync(plan, false, null, PlanListNavigationState.Plans, pilot.Services);
            var manager = (PlanBackupManager)typeof(PlanViewModel).GetField("_planBackupManager", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(editor);

            manager.SaveBackup();
            Assert.False(PlanBackupManager.Exists(plan.SaveId, dataBase));

            WorkViewModel survey = editor.TaskItems.Single(work => work.TaskName == "Survey");
            editor.GanttModel.InsertNewItemInParent(new WorkViewModel(new Work { TaskName = "Permit", StartTime = survey.StartTime }, plan), survey.PlanActivity, -1, true);
            manager.SaveBackup();
            manager.Stop();
            Assert.True(PlanBackupManager.Exists(plan.SaveId, dataBase));

            // The plan is gone from the service: nothing is restored.
            Assert.Null(await PlanBackupManager.RestorePlanAsync(DispatchProxy.Create<IPlanService, ServicesDouble>(), dataBase, plan.SaveId));

            Plan restored = await PlanBackupManager.RestorePlanAsync(pilot.Get<IPlanService>(), dataBase, plan.SaveId);
            Assert.Equal(new[] { ("Survey", 0, 1), ("Permit", 1, 2), ("Piling", 0, 3), ("Pile cap", 1, 4) },
                restored.TaskItems.Select(work => (work.TaskName, work.IndentLevel, work.SortOrder)));
            Assert.Equal(plan.PlanName, restored.PlanInfo.Name);

            PlanBackupManager.DeleteBackup(plan.SaveId, dataBase);
            Assert.False(PlanBackupManager.Exists(plan.SaveId, dataBase));
        }
    }
}
