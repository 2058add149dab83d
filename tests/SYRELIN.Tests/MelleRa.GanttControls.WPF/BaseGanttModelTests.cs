using System;
using MelleRa.GanttControls.HierarchicalModel;
using MelleRa.Windows.Controls.Gantt.Model;
using Xunit;

namespace SYRELIN.Tests.GanttControls
{
    public class BaseGanttModelTests
    {
        [Fact]
        public void ValidTimesTakeTheStartAndTheEndFromThePassedSchedule()
        {
            // 2024-03-11 is a Monday: 18:00 is working time on a 24x5 schedule, not on the model's 8x5.
            var model = new SimpleGanttModel();
            DateTime start = default, end = default;

            model.ConvertToValidTimes(new DateTime(2024, 3, 11, 18, 0, 0), TimeSpan.FromHours(2), WorkTimeSchedule.Schedule24X5, ref start, ref end);

            Assert.Equal(new DateTime(2024, 3, 11, 18, 0, 0), start);
            Assert.Equal(new DateTime(2024, 3, 11, 20, 0, 0), end);
        }
    }
}
