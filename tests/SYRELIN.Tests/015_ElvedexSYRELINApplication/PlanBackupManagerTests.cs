using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Threading.Tasks;
using Elvedex.SYRELIN.Application.Tools;
using Elvedex.SYRELIN.Application.ViewModel;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.DatabaseCache;
using SYRELIN.Tests.DatabaseCache;
using Xunit;

namespace SYRELIN.Tests.ElvedexSYRELINApplication
{
    /// <summary>
    /// The local backup of a plan open for editing: kept while there are unsaved changes, read
    /// back only for a plan the service still has.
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

        [Fact]
        public async Task BackupIsWrittenOnlyWithChangesAndRestoredForAnExistingPlan()
        {
            await UserServiceDouble.LoadAsync();
            IDataBaseService dataBase = DispatchProxy.Create<IDataBaseService, ServicesDouble>();
            ((ServicesDouble)(object)dataBase).DataBaseName = "Test/" + Guid.NewGuid();
            IPlanService planService = DispatchProxy.Create<IPlanService, ServicesDouble>();
            var model = new Plan { SaveId = Guid.NewGuid().ToString() };
            model.TaskItems.Add(new Work { TaskId = 1, TaskName = "Unsaved work" });
            ShortPlanViewModel plan = await ShortPlanViewModel.CreateAsync(model, null);
            bool hasChanges = false;
            var manager = new PlanBackupManager(plan, dataBase, () => hasChanges);
            manager.Start();

            manager.SaveBackup();
            Assert.False(PlanBackupManager.Exists(plan.SaveId, dataBase));

            hasChanges = true;
            manager.SaveBackup();
            manager.Stop();
            Assert.True(PlanBackupManager.Exists(plan.SaveId, dataBase));

            // The plan is gone from the service: nothing is restored.
            Assert.Null(await PlanBackupManager.RestorePlanAsync(planService, dataBase, plan.SaveId));

            var saved = new Plan { SaveId = plan.SaveId };
            saved.PlanInfo.Name = "Saved";
            ((ServicesDouble)(object)planService).Plans[plan.SaveId] = saved;
            Plan restored = await PlanBackupManager.RestorePlanAsync(planService, dataBase, plan.SaveId);
            Assert.Equal("Unsaved work", Assert.Single(restored.TaskItems).TaskName);
            Assert.Equal("Saved", restored.PlanInfo.Name);

            PlanBackupManager.DeleteBackup(plan.SaveId, dataBase);
            Assert.False(PlanBackupManager.Exists(plan.SaveId, dataBase));
        }
    }
}
