/*
 * Checks that the live list of a resource's activities raises exactly two collection changes when
 * a task drops its other resource, and still ends up holding that task once.
 */
using MelleRa.Windows.Controls.Gantt.Model;
using Xunit;

namespace SYRELIN.Tests.GanttControls
{
    public class ResourceAssignmentTrackerTests
    {
        [Fact]
        public void EachAssignmentChangeUpdatesTheResourceListOnce()
        {
            var model = new SimpleGanttModel();
            var first = new SimpleGanttResource { ResourceID = "1", ResourceName = "Ivanov" };
            var second = new SimpleGanttResource { ResourceID = "2", ResourceName = "Petrov" };
            model.GanttResources.Add(first);
            model.GanttResources.Add(second);
            var task = model.CreateNewActivity(null);
            // The list is taken before the assignments are added and is expected to update itself
            // as they change.
            var secondsTasks = model.GetResourceActivityList(second);
            task.Assignments.Add(new ResourceAssignment(first));
            task.Assignments.Add(new ResourceAssignment(second));
            int changes = 0;
            // The handler is attached only after setup, so only changes caused by the removal are
            // counted.
            secondsTasks.CollectionChanged += (sender, e) => changes++;

            task.Assignments.RemoveAt(0);

            // One removal and one addition: the task is listed again under the resource it keeps.
            Assert.Equal(2, changes);
            Assert.Equal(new[] { task }, secondsTasks);
        }
    }
}
