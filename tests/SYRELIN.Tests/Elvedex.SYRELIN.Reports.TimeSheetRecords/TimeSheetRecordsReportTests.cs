/*
 * Checks the timesheet report, which lists journal records read through ITaskRecordService. Five
 * records are created. Only two of them are by the ticked employee, lie inside the March period
 * and belong to the listed plan. The other three differ in one way each: a later date, another
 * plan, or an unticked employee. The report data is prepared, then written by
 * HorizontalReportRunner, and the sheet must hold those two records in date order and nothing
 * more.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ClosedXML.Excel;
using Elvedex.SYRELIN.Application.ViewModel;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.DatabaseCache;
using Elvedex.SYRELIN.Reports.TimeSheetRecords;
using SYRELIN.Tests.PilotIceServices;
using Xunit;
using Resources = Ru.SYRELIN.Localization.Properties.Resources;

namespace SYRELIN.Tests.Reports
{
    /// <summary>
    /// Timesheet records: the journal records of the ticked employees in the period, read
    /// through the task record service, one row each for the plans of the list.
    /// </summary>
    [Collection(nameof(ResourceCache))]
    public class TimeSheetRecordsReportTests
    {
        [Fact]
        public async Task TheTickedEmployeesRecordsOfTheListedPlansInThePeriodAreListed()
        {
            var services = await PilotServices.CreateAsync();
            var engineer = new ResourceId(services.Engineer.Id, ResourceRole.Resource);
            var admin = new ResourceId(services.Admin.Id, ResourceRole.Resource);
            var listed = new PlanInfo { Id = Guid.NewGuid().ToString(), Name = "План А" };
            var records = services.Get<ITaskRecordService>();
            // This record is created first, but it is expected in row 4, below the earlier-dated
            // record, so rows follow the record date rather than the creation order.
            await records.CreateTaskJournalRecordAsync(Record(engineer, listed.Id, new DateTime(2024, 3, 12), 2, "Чертежи"));
            await records.CreateTaskJournalRecordAsync(Record(engineer, listed.Id, new DateTime(2024, 3, 5), 6, "Выезд на объект"));
            await records.CreateTaskJournalRecordAsync(Record(engineer, listed.Id, new DateTime(2024, 4, 2), 8, "После периода"));
            // A fresh Guid as the plan id gives a plan that is not in the report's list.
            await records.CreateTaskJournalRecordAsync(Record(engineer, Guid.NewGuid().ToString(), new DateTime(2024, 3, 6), 3, "Чужой план"));
            await records.CreateTaskJournalRecordAsync(Record(admin, listed.Id, new DateTime(2024, 3, 7), 1, "Не отмечен"));
            // The empty project list is why column 4 is expected to read Resources.WithoutProject.
            var report = new TimeSheetRecordsReport(new List<PlanInfo> { listed }, new List<ProjectViewModel>());
            // Both employees are offered to the view model, but none is ticked yet.
            var model = new ReportViewModel(report, new[] { engineer, admin }.Select(id => ResourceCache.GetResourceById(id)), new[] { listed }, new ProjectViewModel[0]);
            model.StartTime = new DateTime(2024, 3, 1);
            model.EndTime = new DateTime(2024, 3, 31);
            // Only the engineer is ticked, so the admin's in-period record for the listed plan
            // must not appear.
            model.FilteredResources.Single(x => x.Resource.ResourceId == engineer).IsSelected = true;
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xlsx");

            // The data is read from the record service before the runner writes the file.
            await report.PrepareReportData();
            HorizontalReportRunner.Run(report, file);

            using (var workbook = new XLWorkbook(file))
            {
                var sheet = workbook.Worksheet(Resources.EmployeesTimeSheets);
                Assert.Equal(Resources.RecordDate, sheet.Cell(1, 6).GetString());
                // Row 3 is the first data row and starts its numbering at 1.
                Assert.Equal(new object[] { 1.0, "Egor Engineer" }, new[] { 1, 2 }.Select(c => sheet.Cell(3, c).Value).ToArray());
                Assert.Equal(new object[] { Resources.WithoutProject, "План А" }, new[] { 4, 5 }.Select(c => sheet.Cell(3, c).Value).ToArray());
                // The 5 March record (6 hours) comes before the 12 March one, although it was
                // created later.
                Assert.Equal(new DateTime(2024, 3, 5), sheet.Cell(3, 6).GetDateTime());
                Assert.Equal(6, sheet.Cell(3, 7).GetDouble());
                Assert.Equal("Выезд на объект", sheet.Cell(3, 9).GetString());
                Assert.Equal(new DateTime(2024, 3, 12), sheet.Cell(4, 6).GetDateTime());
                Assert.True(sheet.Cell(5, 1).IsEmpty());
            }
        }

        /// <summary>
        /// Builds a record with a fresh task id. The plan id is parsed with Guid.Parse, so planId
        /// must be a Guid string.
        /// </summary>
        private static TaskJournalRecord Record(ResourceId creator, string planId, DateTime date, double hours, string description)
        {
            return new TaskJournalRecord
            {
                TaskId = new Id(Guid.NewGuid()), PlanId = new Id(Guid.Parse(planId)), RecordCreatorId = creator,
                RecordDate = date, RealEffortHours = hours, Description = description
            };
        }
    }
}
