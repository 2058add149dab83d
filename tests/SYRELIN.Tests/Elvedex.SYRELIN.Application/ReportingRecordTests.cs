using Elvedex.SYRELIN.Application.ViewModel.TaskDashBoard;
using Elvedex.SYRELIN.Data.Models;
using Xunit;

namespace SYRELIN.Tests.ElvedexSYRELINApplication
{
    public class ReportingRecordTests
    {
        /// <summary>
        /// An effort row is saved only with a task and 0 &lt; hours &lt;= 24; choosing the
        /// task binds the journal record to the task and its plan.
        /// </summary>
        [Theory]
        [InlineData(true, 8, true)]
        [InlineData(true, 24, true)]
        [InlineData(true, 0, false)]
        [InlineData(true, 24.5, false)]
        [InlineData(false, 8, false)]
        public void RowIsValidOnlyWithATaskAndHoursOfOneDay(bool withTask, double hours, bool valid)
        {
            var task = new TaskInfo { Id = new Id(System.Guid.NewGuid()), PlanId = new Id(System.Guid.NewGuid()) };
            var record = new ReportingRecord(new TaskJournalRecord(), null) { Hours = hours };
            if (withTask)
            {
                record.Activity = task;
                Assert.Equal(task.Id, record.Model.TaskId);
                Assert.Equal(task.PlanId, record.Model.PlanId);
            }

            Assert.Equal(valid, record.IsValid);
            Assert.Equal(valid, string.IsNullOrEmpty(record.Error));
        }
    }
}
