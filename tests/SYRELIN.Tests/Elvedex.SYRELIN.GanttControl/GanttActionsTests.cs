/*
 * Records dependency actions on a `SimplePlanGanttModel` in an `ActionManager` and checks that
 * undo and redo put the model's links back as they were. The tests join the `UndoRedoManager`
 * collection, so xUnit runs them in sequence with the other tests in it.
 */
using System;
using System.Linq;
using Elvedex.SYRELIN.GanttControl.Interfaces;
using Elvedex.SYRELIN.GanttControl.Models;
using Elvedex.SYRELIN.GanttControl.Tools;
using MelleRa.Undo;
using Telerik.Windows.Controls.GanttView;
using Xunit;

namespace SYRELIN.Tests.GanttControl
{
    [Collection("UndoRedoManager")]
    public class GanttActionsTests
    {
        // 2024-03-11 is a Monday.
        private static readonly DateTime Monday8 = new DateTime(2024, 3, 11, 8, 0, 0);

        /// <summary>
        /// A fresh model with two top-level activities, since a null parent is passed to each.
        /// </summary>
        private static (SimplePlanGanttModel, IPlanActivity, IPlanActivity) TwoTasks()
        {
            var model = new SimplePlanGanttModel();
            var a = model.CreateNewActivity(null);
            var b = model.CreateNewActivity(null);
            return (model, a, b);
        }

        [Fact]
        public void LinkActionIsUndoneAndRedone()
        {
            var (model, a, b) = TwoTasks();
            var manager = new ActionManager();

            // Recording runs the action at once, so the link from a to b exists before any undo.
            manager.RecordAction(new CreateNewDependencyAction(model, a, b, false));
            Assert.Same(a, model.Dependencies.Single().FromActivity);

            // Undo removes the link, and redo creates the link to b again.
            manager.Undo();
            Assert.Empty(model.Dependencies);

            manager.Redo();
            Assert.Same(b, model.Dependencies.Single().ToActivity);
        }

        [Fact]
        public void UndoOfAnUnlinkRestoresTypeAndLag()
        {
            var (model, a, b) = TwoTasks();
            // A start-to-start link with a lag of two hours, so the undo below has something
            // besides the default type and lag to restore.
            var dep = model.CreateNewDependency(a, b, DependencyType.StartStart, TimeSpan.FromHours(2));
            var manager = new ActionManager();

            // The UI has already removed the link; the first execute is skipped.
            model.Dependencies.Remove(dep);
            manager.RecordAction(new DeleteDependencyAction(model, dep, true));
            Assert.Empty(model.Dependencies);

            // The restored link carries the type and lag that the delete action kept from the
            // removed link.
            manager.Undo();
            var restored = model.Dependencies.Single();
            Assert.Equal(DependencyType.StartStart, restored.Type);
            Assert.Equal(TimeSpan.FromHours(2), restored.Lag);
        }
    }
}
