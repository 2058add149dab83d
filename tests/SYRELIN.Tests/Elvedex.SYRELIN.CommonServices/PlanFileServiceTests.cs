/*
 * Tests the plan file service against real files in a temporary folder. A plan saved with its
 * database name and version reads back the same, and a missing file gives null. A file that is not
 * a plan throws, a failed save returns false, and the older plan element's numbers are read the
 * same under any current culture.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Elvedex.SYRELIN.Common;
using Elvedex.SYRELIN.CommonServices.Services.PlanServices;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.Data.Models.CustomFields;
using Xunit;

namespace SYRELIN.Tests.CommonServices
{
    public class PlanFileServiceTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own folder, and Dispose
        /// removes it with its contents.
        /// </summary>
        private readonly string _folder = Directory.CreateTempSubdirectory("syrelin-planfile-").FullName;

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void PlanSavedToAFileReadsBackTheSame()
        {
            var plan = new Plan { ProjectName = "Реконструкция", SaveId = "7" };
            plan.TaskItems.Add(new Work { TaskName = "Обмер", SortOrder = 1 });
            plan.TaskItems.Add(new Work { TaskName = "Проект", SortOrder = 2 });
            var saved = new SerializablePlan(plan, new List<PlanCustomField>(), new List<BaseCustomField>(), "SYRELIN", "5.0");
            string path = Path.Combine(_folder, "plan.syrelin");
            var service = new PlanFileService();

            Assert.True(service.SavePlanToFile(path, saved));
            SerializablePlan read = service.GetPlanFromFile(path);

            Assert.Equal("SYRELIN", read.DataBaseName);
            Assert.Equal("5.0", read.SyrelinVersion);
            Assert.Equal("7", read.Plan.SaveId);
            // Works are compared in order as (GuidId, name) pairs, so the read plan must keep each
            // work's id and the saved order.
            Assert.Equal(plan.TaskItems.Select(w => (w.GuidId, w.TaskName)), read.Plan.TaskItems.Select(w => (w.GuidId, w.TaskName)));
            Assert.Equal("Реконструкция", service.GetPlanInfoFromXml(File.ReadAllText(path)).Name);
        }

        [Fact]
        public void MissingFileGivesNoPlan()
        {
            Assert.Null(new PlanFileService().GetPlanFromFile(Path.Combine(_folder, "none.syrelin")));
        }

        [Fact]
        public void FileThatIsNotAPlanIsRefused()
        {
            string path = Path.Combine(_folder, "notes.syrelin");
            File.WriteAllText(path, "<notes><note>Купить бумагу</note></notes>");

            // The two readers fail in different ways on the same foreign XML: the full reader
            // throws InvalidOperationException and the info reader throws InvalidDataException.
            Assert.Throws<InvalidOperationException>(() => new PlanFileService().GetPlanFromFile(path));
            Assert.Throws<InvalidDataException>(() => new PlanFileService().GetPlanInfoFromXml(File.ReadAllText(path)));
        }

        [Fact]
        public void FailedSaveIsReportedAndGivesFalse()
        {
            // The handler is removed in finally, so it does not stay subscribed for tests that run
            // later.
            Func<bool> dontShow = () => true;
            ErrorHandler.DontShowEvent += dontShow;
            try
            {
                var saved = new SerializablePlan(new Plan(), new List<PlanCustomField>(), new List<BaseCustomField>(), "", "");
                // The target folder does not exist, so the write fails, and the service reports
                // that by returning false rather than by throwing.
                Assert.False(new PlanFileService().SavePlanToFile(Path.Combine(_folder, "no", "such", "plan.syrelin"), saved));
            }
            finally
            {
                ErrorHandler.DontShowEvent -= dontShow;
            }
        }

        [Fact]
        public void OlderPlanElementReadsItsCostWhereTheDecimalSeparatorIsAComma()
        {
            var culture = System.Globalization.CultureInfo.CurrentCulture;
            // ru-RU writes decimals with a comma, while the attributes use a dot. The old culture
            // is restored in finally because CurrentCulture stays on the thread for later tests.
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("ru-RU");
            try
            {
                var info = new PlanFileService().GetPlanInfoFromXml("<export><plan name=\"Обмер\" cost=\"1234.5\" effort=\"2.5\" /></export>");

                Assert.Equal(1234.5, info.PlannedCost);
                Assert.Equal(2.5, info.BaseEffort);
            }
            finally
            {
                System.Globalization.CultureInfo.CurrentCulture = culture;
            }
        }
    }
}
