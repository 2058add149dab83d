/*
 * Runs the simple plan gantt model through scheduling on its 8x5 schedule. It covers successors
 * moved by dependencies, refused links, a child's latest start, filtering, parsing of predecessor
 * text and the removal of tasks from the model's list. Each test builds a fresh model and adds
 * tasks through the Task helper, so every schedule starts from the same Monday morning.
 */
using System;
using System.Globalization;
using System.Linq;
using Elvedex.SYRELIN.GanttControl.Interfaces;
using Elvedex.SYRELIN.GanttControl.Models;
using Elvedex.SYRELIN.GanttControl.Models.Addings;
using MelleRa.GanttControls.HierarchicalModel;
using Telerik.Windows.Controls.GanttView;
using Xunit;

namespace SYRELIN.Tests.GanttControl
{
    public class PlanGanttModelTests
    {
        // 2024-03-11 is a Monday.
        private static readonly DateTime Monday8 = new DateTime(2024, 3, 11, 8, 0, 0);

        /// <summary>
        /// Creates a root task that starts Monday 8:00 with eight hours of effort. On the 8x5
        /// schedule that fills the day, so the task ends at 16:00.
        /// </summary>
        private static IPlanActivity Task(SimplePlanGanttModel model)
        {
            var activity = model.CreateNewActivity(null);
            activity.Start = Monday8;
            activity.Effort = TimeSpan.FromHours(8);
            return activity;
        }

        [Fact]
        public void FinishStartLinkMovesTheSuccessorToTheNextWorkingMorning()
        {
            var model = new SimplePlanGanttModel();
            var a = Task(model);
            var b = Task(model);

            // a ends Monday 16:00, the end of the working day, so the finish-start link pushes b
            // to Tuesday 8:00, and its eight hours end at 16:00.
            model.CreateNewDependency(a, b);

            Assert.Equal(Monday8.AddHours(8), a.End);
            Assert.Equal(Monday8.AddDays(1), b.Start);
            Assert.Equal(Monday8.AddDays(1).AddHours(8), b.End);
        }

        [Fact]
        public void LinksThatRepeatReverseOrCloseACycleAreRefused()
        {
            var model = new SimplePlanGanttModel();
            var a = Task(model);
            var b = Task(model);
            var c = Task(model);
            model.CreateNewDependency(a, b);
            model.CreateNewDependency(b, c);

            // These are refused: a self-link, a repeat of a→b, its reverse b→a, and c→a, which
            // would close a→b→c→a. a→c only adds a parallel path, so it is allowed.
            Assert.False(model.CanAddNewDependency(a, a));
            Assert.False(model.CanAddNewDependency(a, b));
            Assert.False(model.CanAddNewDependency(b, a));
            Assert.False(model.CanAddNewDependency(c, a));
            Assert.True(model.CanAddNewDependency(a, c));
        }

        [Fact]
        public void LinkGivenANewPredecessorFollowsItAndCanBeRemoved()
        {
            var model = new SimplePlanGanttModel();
            var a = Task(model);
            var b = Task(model);
            var c = Task(model);
            var link = model.CreateNewDependency(a, b);
            c.Start = Monday8.AddDays(1);

            ((IDependency)link).FromTask = c;
            // The link now points at c, which runs Tuesday 8:00 to 16:00, so b moves to Wednesday
            // 8:00. Moving c again moves b again, which shows the link follows c and no longer a.
            Assert.Equal(Monday8.AddDays(2), b.Start);

            c.Start = Monday8.AddDays(2);
            Assert.Equal(Monday8.AddDays(3), b.Start);

            model.Dependencies.Remove(link);
            Assert.Empty(model.Dependencies);
        }

        [Fact]
        public void LatestStartOfAChildKeepsItsSuccessorLimitBelowTheParentOne()
        {
            var model = new SimplePlanGanttModel();
            var summary = Task(model);
            var child = summary.CreateNewChildActivity(null);
            child.Start = Monday8;
            child.Effort = TimeSpan.FromHours(8);
            var sibling = summary.CreateNewChildActivity(null);
            sibling.Start = Monday8.AddDays(3);
            sibling.Effort = TimeSpan.FromHours(8);
            var other = Task(model);
            other.Start = Monday8.AddDays(1);
            var childSuccessor = Task(model);
            var summarySuccessor = Task(model);
            // The child must start a working day before its successor (Tuesday), the summary a
            // working day before its own (Wednesday).
            model.CreateNewDependency(child, childSuccessor, DependencyType.StartStart, TimeSpan.FromHours(8));
            model.CreateNewDependency(summary, summarySuccessor, DependencyType.StartStart, TimeSpan.FromHours(8));
            model.CreateNewDependency(other, summarySuccessor);
            ((BasePlanActivity)childSuccessor).IsStartTimeBlockedForCorrection = true;
            ((BasePlanActivity)summarySuccessor).IsStartTimeBlockedForCorrection = true;

            // childSuccessor lands on Tuesday 8:00, while other pushes summarySuccessor to
            // Wednesday 8:00. With both starts blocked, the child's limit is Tuesday less one
            // working day, Monday 8:00. That is tighter than the summary's limit of Tuesday 8:00,
            // and it is the one returned.
            Assert.Equal(Monday8, ((BasePlanActivity)child).CalcMaxStart(false));
        }

        [Fact]
        public void FilterHidesASummaryWithoutMatchesUnlessItIsAlwaysShown()
        {
            var model = new SimplePlanGanttModel();
            var summary = Task(model);
            summary.CreateNewChildActivity(null);

            // A predicate that matches nothing hides the summary by default. With
            // AlwaysShowSummaryTask the summary stays shown, but its child is still filtered out.
            model.Filter(activity => false, new FilterOptions());
            Assert.True(summary.IsFilteredOut);

            model.Filter(activity => false, new FilterOptions { AlwaysShowSummaryTask = true });
            Assert.False(summary.IsFilteredOut);
            Assert.True(summary.ChildActivities.Single().IsFilteredOut);
        }

        [Fact]
        public void PredecessorTextIsReadIntoIdsTypesAndLags()
        {
            // The form written by the MS Project export: "7SS+ 2" is a start-start link with a
            // two-hour lag.
            DataBoundPlanGantt.ProcessPredecessorString("5, 7SS+ 2, 3FF- 1", 1.0,
                out var ids, out var types, out var lags, out var error);

            // An empty string, not null, means all of the text parsed. A plain id gets a
            // finish-start link with no lag, and with 1.0 as the unit "+ 2" and "- 1" are read as
            // hours.
            Assert.Equal(string.Empty, error);
            Assert.Equal(new[] { 5, 7, 3 }, ids);
            Assert.Equal(new[] { DependencyType.FinishStart, DependencyType.StartStart, DependencyType.FinishFinish }, types);
            Assert.Equal(new[] { TimeSpan.Zero, TimeSpan.FromHours(2), TimeSpan.FromHours(-1) }, lags);

            // A bad entry does not stop the parse. "5XX" still yields id 5 along with a type
            // error, "A" yields no id, and both messages go into the one error string.
            DataBoundPlanGantt.ProcessPredecessorString("5XX, A", 1.0, out ids, out _, out _, out error);
            Assert.Equal(new[] { 5 }, ids);
            Assert.Contains("XX is not a valid Dependency Type", error);
            Assert.Contains("Unexpected string encountered: A", error);
        }

        [Fact]
        public void ValidTimesTakeTheStartAndTheEndFromThePassedSchedule()
        {
            // 18:00 on a Monday is working time on a 24x5 schedule, not on the model's 8x5.
            var model = new SimplePlanGanttModel();
            DateTime start = default, end = default;

            // The start and end come back as 18:00 and 20:00, unmoved, because the conversion uses
            // the passed schedule.
            model.ConvertToValidTimes(Monday8.AddHours(10), TimeSpan.FromHours(2), WorkTimeSchedule.Schedule24X5, ref start, ref end);

            Assert.Equal(Monday8.AddHours(10), start);
            Assert.Equal(Monday8.AddHours(12), end);
        }

        [Fact]
        public void ReplacedAndClearedTasksLeaveTheModelsList()
        {
            var model = new SimplePlanGanttModel();
            var summary = Task(model);
            var child = summary.CreateNewChildActivity(null);
            var replaced = Task(model);
            var index = model.Activities.IndexOf(replaced);

            // Replacing a root by index and clearing a summary's children must both remove the old
            // tasks from AllActivities, not only from the lists they were taken from.
            model.Activities[index] = new SimplePlanActivity(model);
            summary.ChildActivities.Clear();

            Assert.DoesNotContain(replaced, model.AllActivities);
            Assert.DoesNotContain(child, model.AllActivities);
        }

        [Fact]
        public void AFractionalLagReadsBackWholeWhereTheDecimalSeparatorIsAComma()
        {
            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("ru-RU");
            try
            {
                var model = new SimplePlanGanttModel();
                var a = Task(model);
                var b = Task(model);
                model.CreateNewDependency(a, b, DependencyType.FinishStart, TimeSpan.FromHours(1.5));

                // The lag that the model wrote into b's predecessor text is parsed with the
                // model's own lag unit. Under a comma culture it must still come back as 1.5
                // hours, so the writer and the parser have to agree on the separator.
                DataBoundPlanGantt.ProcessPredecessorString(b.PredecessorIndexString, model.LagStringUnitsInHours, out var ids, out _, out var lags, out var error);

                Assert.Equal(new[] { a.Id }, ids);
                Assert.Equal(new[] { TimeSpan.FromHours(1.5) }, lags);
                Assert.Equal(string.Empty, error);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void AMovedLinkStillMovesItsSuccessor()
        {
            var model = new SimplePlanGanttModel();
            var a = Task(model);
            var b = Task(model);
            var c = Task(model);
            model.CreateNewDependency(a, b);
            model.CreateNewDependency(a, c);

            // Reordering the dependency list must keep both links active. a moves to Tuesday and
            // ends at 16:00, so b and c each start Wednesday 8:00.
            model.Dependencies.Move(0, 1);
            a.Start = Monday8.AddDays(1);

            Assert.Equal(Monday8.AddDays(2), b.Start);
            Assert.Equal(Monday8.AddDays(2), c.Start);
        }

        [Fact]
        public void LeafMadeAChildLosesItsLinkToTheNewParentsSummary()
        {
            var model = new SimplePlanGanttModel();
            var summary = Task(model);
            var parent = summary.CreateNewChildActivity(null);
            parent.Start = Monday8;
            parent.Effort = TimeSpan.FromHours(8);
            var leaf = Task(model);
            model.CreateNewDependency(leaf, summary);

            // leaf precedes summary, and parent sits under summary, so making leaf a child of
            // parent would put it beneath its own successor. Preparing that parenting removes the
            // link.
            model.PrepareParenting(parent, leaf);

            Assert.Empty(model.Dependencies);
        }
    }
}
