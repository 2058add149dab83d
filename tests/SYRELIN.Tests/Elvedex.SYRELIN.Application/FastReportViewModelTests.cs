using System;
using Elvedex.SYRELIN.Application.ViewModel.FastReport;
using Xunit;

namespace SYRELIN.Tests.ElvedexSYRELINApplication
{
    /// <summary>
    /// The options dialog before the FastReport designer writes into the options the
    /// report is built from, keeping the period ordered and journals only with works.
    /// </summary>
    public class FastReportViewModelTests
    {
        [Fact]
        public void PeriodStaysOrderedAndJournalsGoOnlyWithWorks()
        {
            var options = new FastReportOptions();
            var dialog = new FastReportViewModel(options);

            dialog.EndDate = new DateTime(2024, 3, 1);
            dialog.StartDate = new DateTime(2024, 3, 10);
            Assert.Equal(new DateTime(2024, 3, 10), options.EndDate);
            dialog.EndDate = new DateTime(2024, 2, 1);
            Assert.Equal(new DateTime(2024, 2, 1), options.StartDate);

            dialog.IncludeActivities = false;
            Assert.False(options.IncludeJournals);
            dialog.IncludeJournals = true;
            Assert.True(options.IncludeActivities);
        }
    }
}
