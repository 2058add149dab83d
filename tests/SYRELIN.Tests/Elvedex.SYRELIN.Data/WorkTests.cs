/*
 * Checks that a cloned work gets its own calendar. Giving the copy another resource moves only the
 * copy's calendar to that resource; the original's calendar still points at the first.
 */
using Elvedex.SYRELIN.Data.Models;
using Xunit;

namespace SYRELIN.Tests.Data
{
    public class WorkTests
    {
        [Fact]
        public void CopyGivenAnotherExecutorLeavesTheOriginalsSchedule()
        {
            var first = ResourceExtensions.GetFakeResource(new ResourceId(1, ResourceRole.Resource), "Иванов", ResourceRole.Resource);
            var second = ResourceExtensions.GetFakeResource(new ResourceId(2, ResourceRole.Resource), "Петров", ResourceRole.Resource);
            var work = new Work { TaskName = "Обмер", Resource = first };

            var copy = (Work)work.Clone();
            copy.Resource = second;

            Assert.Same(first, work.Calendare.Resource);
            Assert.Same(second, copy.Calendare.Resource);
        }
    }
}
