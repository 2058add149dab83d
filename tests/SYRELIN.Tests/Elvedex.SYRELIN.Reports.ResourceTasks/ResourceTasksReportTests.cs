/*
 * Checks the resource-tasks report, which writes one Excel row for each work of the resource
 * chosen in the settings that falls in the period. A plan is opened with works spread around a
 * fixed Monday. A ReportViewModel is then built on the report to set the resource and the period,
 * and the file from RunReport is read back with ClosedXML. When there is no resource to choose,
 * the settings stay invalid and the sheet keeps only its header.
 */
using System;
using System.Threading.Tasks;
using ClosedXML.Excel;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.DatabaseCache;
using Elvedex.SYRELIN.Reports.ResourceTasks;
using Xunit;
using Resources = Ru.SYRELIN.Localization.Properties.Resources;

namespace SYRELIN.Tests.Reports
{
    [Collection(nameof(ResourceCache))]
    public class ResourceTasksReportTests : PlanEditor
    {
        /// <summary>
        /// Every work date is an offset from this Monday at 08:00.
        /// </summary>
        private static readonly DateTime Monday = new DateTime(2024, 3, 4, 8, 0, 0);

        [Fact]
        public async Task TheChosenResourcesWorksInThePeriodAreListed()
        {
            var shared = Work(2, "Экспертиза", Monday.AddDays(1), 8);
            // Two serialized resource ids joined by a comma assign the shared work to both
            // resources at once.
            shared.Resources = Ivanov.ResourceId.Serialize() + "," + Petrov.ResourceId.Serialize();
            // For the chosen resource, the works lie at -7, +1 (shared), +4 and +7 days, and the
            // +2 work belongs to the other resource only. That leaves the +1 and +4 works inside a
            // Monday-to-Friday period.
            var plan = await OpenAsync(Work(1, "Изыскания", Monday.AddDays(-7), 8, Petrov), shared, Work(3, "Смета", Monday.AddDays(4), 8, Petrov),
                Work(4, "Опоры", Monday.AddDays(2), 8, Ivanov), Work(5, "Пролёт", Monday.AddDays(7), 8, Petrov));
            var resources = new[] { Ivanov, Petrov };
            var report = new ResourceTasksReport(plan, resources);
            // EndTime is Friday at midnight, yet the Friday 08:00 work is still listed, so the
            // last day of the period counts as a whole day.
            var settings = new ReportViewModel(report, resources) { Resource = Petrov, StartTime = Monday.Date, EndTime = Monday.Date.AddDays(4) };

            var file = RunReport(report);

            using (var workbook = new XLWorkbook(file))
            {
                var sheet = workbook.Worksheet(Resources.WorksForResource);
                // the shared work and the one on the last day of the period; the number follows the filtered list
                Assert.Equal(new object[] { 1.0, "Экспертиза", new DateTime(2024, 3, 5), "Иванов Петров " }, Cells(sheet, 3, 1, 5, 7, 12));
                Assert.Equal(new object[] { 2.0, "Смета", new DateTime(2024, 3, 8), "Петров " }, Cells(sheet, 4, 1, 5, 7, 12));
                // An empty row 5 shows that exactly two works were written.
                Assert.True(sheet.Cell(5, 1).IsEmpty());
            }
            Assert.True(settings.IsValid);
        }

        [Fact]
        public async Task WithNoResourceToChooseTheSettingsAreInvalidAndTheSheetHasOnlyTheHeader()
        {
            var plan = await OpenAsync(Work(1, "Изыскания", Monday, 8, Petrov));
            var report = new ResourceTasksReport(plan, new Resource[0]);
            var settings = new ReportViewModel(report, new Resource[0]);

            var file = RunReport(report);

            // With an empty resource list, the view model has nothing to preselect.
            Assert.Null(settings.Resource);
            Assert.False(settings.IsValid);
            using (var workbook = new XLWorkbook(file))
            {
                var sheet = workbook.Worksheet(1);
                Assert.Equal(Resources.WorkHeader, sheet.Cell(1, 5).GetString());
                Assert.True(sheet.Cell(3, 1).IsEmpty());
            }
        }
    }
}
