/*
 * Checks the merge that BasePlanService.MergePlanChanges performs between the plan's SourceXml
 * (the copy an edit started from), the server's XML and the local XML. Plans are built with
 * NewPlan, serialized with DataSerializer, and the merged XML is read back to compare work names
 * and GUIDs in order. The static GUIDs let the same work be matched across all three copies.
 */
using System;
using System.Linq;
using Elvedex.Common;
using Elvedex.SYRELIN.CommonServices.Services.PlanServices;
using Elvedex.SYRELIN.Data.Models;
using Xunit;

namespace SYRELIN.Tests.CommonServices
{
    public class BasePlanServiceTests
    {
        /// <summary>
        /// Subclass that exposes the protected MergePlanChanges to the tests; both base constructor
        /// arguments are null here.
        /// </summary>
        private sealed class PlanService : BasePlanService
        {
            public PlanService() : base(null, null)
            {
            }

            public string Merge(Plan plan, string serverData, string currentData)
            {
                return MergePlanChanges(plan, serverData, currentData);
            }
        }

        private static readonly Guid Survey = Guid.NewGuid();
        private static readonly Guid Design = Guid.NewGuid();
        private static readonly Guid Estimate = Guid.NewGuid();

        /// <summary>
        /// SortOrder counts up from 1 in argument order, so (Survey, Design) gets 1 and 2.
        /// </summary>
        private static Plan NewPlan(params (Guid guid, string name)[] works)
        {
            var plan = new Plan { ProjectName = "План", SaveId = "1" };
            int order = 1;
            foreach (var (guid, name) in works)
                plan.TaskItems.Add(new Work { GuidId = guid, TaskName = name, SortOrder = order++ });
            return plan;
        }

        [Fact]
        public void SaveKeepsTheServerEditAndTheLocalEdit()
        {
            string source = DataSerializer.SerealizeData(NewPlan((Survey, "Обмер"), (Design, "Проект")));
            string server = DataSerializer.SerealizeData(NewPlan((Survey, "Обмер здания"), (Design, "Проект")));
            Plan edited = NewPlan((Survey, "Обмер"), (Design, "Проект"), (Estimate, "Смета"));
            // The source is the common starting point: the server renamed Survey, and the local
            // copy added Estimate.
            edited.SourceXml = source;

            string merged = new PlanService().Merge(edited, server, DataSerializer.SerealizeData(edited));

            Plan result = DataSerializer.DeserializeData<Plan>(merged);
            // Both sides' changes survive, in sort order: the server's rename and the local new
            // work.
            Assert.Equal(new[] { "Обмер здания", "Проект", "Смета" }, result.TaskItems.Select(w => w.TaskName));
            Assert.Equal(new[] { Survey, Design, Estimate }, result.TaskItems.Select(w => w.GuidId));
        }

        [Fact]
        public void UnchangedServerCopyTakesTheLocalCopyAndMakesItTheNewSource()
        {
            string source = DataSerializer.SerealizeData(NewPlan((Survey, "Обмер")));
            Plan edited = NewPlan((Survey, "Обмер"), (Design, "Проект"));
            edited.SourceXml = source;
            string current = DataSerializer.SerealizeData(edited);

            // The server XML equals the source, so the server made no change and the local copy is
            // taken as it is.
            string merged = new PlanService().Merge(edited, source, current);

            Assert.Equal(new[] { "Обмер", "Проект" },
                DataSerializer.DeserializeData<Plan>(merged).TaskItems.Select(w => w.TaskName));
            // The merged text also becomes the plan's SourceXml, so a later merge starts from it.
            Assert.Equal(merged, edited.SourceXml);
        }
    }
}
