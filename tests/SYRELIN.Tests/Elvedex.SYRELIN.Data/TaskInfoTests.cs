/*
 * Checks the flags that `TaskInfo` derives from its `State` and how `Work.GetResourceId` picks an
 * executor from the `Resources` string. Both tests build plain model objects and need no services.
 */
using System.Linq;
using Elvedex.SYRELIN.Data.Models;
using Xunit;

namespace SYRELIN.Tests.Data
{
    /// <summary>
    /// Which task states the plan editor lets the user give, revoke or rebind, and how
    /// a work names its executor.
    /// </summary>
    public class TaskInfoTests
    {
        /// <summary>
        /// Each row is a state followed by the four expected flags. Only `DontHand` can be started.
        /// `Hand`, `Start` and `Ready` can be stopped. Only `Break` reports a break. `Finish` and
        /// `Break` count as not open.
        /// </summary>
        [Theory]
        [InlineData(TaskStatus.DontHand, true, false, false, true)]
        [InlineData(TaskStatus.Hand, false, true, false, true)]
        [InlineData(TaskStatus.Start, false, true, false, true)]
        [InlineData(TaskStatus.Ready, false, true, false, true)]
        [InlineData(TaskStatus.Finish, false, false, false, false)]
        [InlineData(TaskStatus.Break, false, false, true, false)]
        public void StateDecidesWhatCanBeDoneWithTheTask(TaskStatus state, bool canBeStarted, bool canBeStopped, bool isBreak, bool isOpen)
        {
            var task = new TaskInfo { State = state };

            Assert.Equal(canBeStarted, task.CanBeStarted);
            Assert.Equal(canBeStopped, task.CanBeStopped);
            Assert.Equal(isBreak, task.StateIsBreak);
            Assert.Equal(isOpen, task.IsNotFinishedTask);
        }

        [Fact]
        public void ExecutorIsTheFirstResourceOfTheAssignments()
        {
            var first = new ResourceId(5, ResourceRole.Resource);
            var second = new ResourceId(9, ResourceRole.Resource);
            // The two assignment strings are joined by a comma. The expected executor is resource
            // 5, the first in the string, even though resource 9 has the larger share (100 against
            // 50).
            var work = new Work { Resources = first.GetAssigmentsString(50) + "," + second.GetAssigmentsString(100) };

            Assert.Equal(first, work.GetResourceId());
            // A `Work` whose `Resources` was never set gives `EmptyResource` instead of throwing.
            Assert.Equal(ResourceId.EmptyResource, new Work().GetResourceId());
        }
    }
}
