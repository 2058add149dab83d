using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.Data.Models.CustomFields;
using Elvedex.SYRELIN.Data.Models.Permissions;
using Elvedex.SYRELIN.DatabaseCache;
using SYRELIN.Tests.PilotIceServices;
using Xunit;

namespace SYRELIN.Tests.ElvedexSYRELINApplication
{
    /// <summary>
    /// Job 2.4: the services that the plan list's export and import commands join, in their order.
    /// </summary>
    [Collection(nameof(ResourceCache))]
    public class PlanFileExportImportTests
    {
        /// <summary>
        /// A plan written to a .syrelin file as the export writes it and read back as the import takes
        /// it in becomes a second actual plan of its own, with the same works.
        /// </summary>
        [Fact]
        public async Task ExportedPlanIsImportedBackAsANewActualPlan()
        {
            PilotServices services = await PilotServices.CreateAsync();
            var planService = services.Get<IPlanService>();
            var files = services.Get<IPlanFileService>();
            string dataBase = services.Get<IDataBaseService>().GetDataBaseName();
            FinancePermission finance = ResourceCache.CurrentUserInfo.GetPermission<FinancePermission>();
            var plan = new Plan { ProjectName = "Bridge", AutorId = ResourceCache.CurrentUserId, State = PlanState.Planned };
            plan.TaskItems.Add(new Work { TaskId = 1, TaskName = "Survey", StartTime = new DateTime(2024, 3, 4) });
            await planService.CreatePlanAsync(plan);
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".syrelin");

            var exported = new SerializablePlan(await planService.GetPlanAsync(plan.SaveId), new List<PlanCustomField>(),
                await services.Get<ICustomFieldsService>().GetCustomFieldsForPlan(plan.SaveId), dataBase, "5.0");
            Assert.True(files.SavePlanToFile(path, PermissionHelper.SetFinancePermissionForExport(finance, exported)));
            SerializablePlan read = PermissionHelper.SetFinancePermissionForImport(finance, files.GetPlanFromFile(path));
            File.Delete(path);
            Plan imported = read.GetAdjustedForDataBasePlan(dataBase, ResourceCache.CurrentUser, ResourceCache.AllResourcesList, new List<PlanCustomField>());
            await planService.CreatePlanAsync(imported);

            Plan[] actual = await planService.GetPlansAsync(PlanServiceFolder.Actual);
            Assert.Equal(new[] { plan.SaveId, imported.SaveId }.OrderBy(id => id), actual.Select(p => p.SaveId).OrderBy(id => id));
            Assert.All(actual, p => Assert.Equal(new[] { "Bridge/Survey" }, p.TaskItems.Select(w => p.ProjectName + "/" + w.TaskName)));
        }
    }
}
