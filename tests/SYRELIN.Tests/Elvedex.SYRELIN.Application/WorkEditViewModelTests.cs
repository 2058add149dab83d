using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Elvedex.SYRELIN.Application.ViewModel;
using Elvedex.SYRELIN.Application.ViewModel.TaskJournalViewModels;
using Elvedex.SYRELIN.Application.ViewModel.WorkDialogViewModels;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.DatabaseCache;
using Elvedex.SYRELIN.GanttControl.Interfaces;
using Elvedex.SYRELIN.GanttControl.Models;
using MelleRa.Windows.Controls.Gantt.Model;
using Microsoft.Extensions.DependencyInjection;
using SYRELIN.Tests.DatabaseCache;
using Xunit;

namespace SYRELIN.Tests.ElvedexSYRELINApplication
{
    /// <summary>
    /// The work properties dialog's model from the edit command to the saved work, with
    /// the journal of the work's Pilot task (as the dialog shows it).
    /// </summary>
    [Collection(nameof(ResourceCache))]
    public class WorkEditViewModelTests
    {
        private static readonly Id PilotTask = new Id(Guid.NewGuid());

        /// <summary>
        /// The Pilot task and its journal as the task service and the journal source give them.
        /// </summary>
        public class TaskSourceDouble : DispatchProxy
        {
            public TaskInfo Task;
            public TaskJournal Journal;

            protected override object Invoke(MethodInfo targetMethod, object[] args)
            {
                switch (targetMethod.Name)
                {
                    case nameof(ITaskService.GetTaskInfoAsync):
                        return System.Threading.Tasks.Task.FromResult((Id)args[0] == Task.Id ? Task : null);
                    case nameof(ITaskJournalDataSource.GetTaskJournalAsync):
                        return System.Threading.Tasks.Task.FromResult((Id)args[0] == Task.Id ? Journal : null);
                    default:
                        throw new NotSupportedException(targetMethod.Name);
                }
            }
        }

        private static T Source<T>(TaskInfo task, TaskJournal journal)
        {
            T service = DispatchProxy.Create<T, TaskSourceDouble>();
            var source = (TaskSourceDouble)(object)service;
            source.Task = task;
            source.Journal = journal;
            return service;
        }

        private static async Task<(WorkEditViewModel dialog, WorkViewModel work, IPlanActivity row)> OpenAsync(Action<Plan, Work> setUp, TaskInfo task = null, TaskJournal journal = null)
        {
            var work = new Work { TaskId = 1, TaskName = "Design", StartTime = new DateTime(2024, 3, 4, 9, 0, 0), DurationTicks = TimeSpan.FromHours(8).Ticks };
            ShortPlanViewModel planViewModel = await ShortPlanViewModelTests.PlanAsync(PlanState.Started, plan => setUp?.Invoke(plan, work), work);
            WorkViewModel workViewModel = planViewModel.TaskItems.Single();

            var services = new ServiceCollection();
            if (task != null)
            {
                services.AddSingleton(Source<ITaskService>(task, journal));
                services.AddSingleton(Source<ITaskJournalDataSource>(task, journal));
            }
            var gantt = new SimplePlanGanttModel();
            IPlanActivity row = gantt.CreateNewActivity(null);
            var activity = new SimplePlanActivity(gantt);
            WorkEditViewModel dialog = await WorkEditViewModel.CreateAsync(workViewModel, ResourceCache.AllowedResourcesList, activity,
                new List<IPlanActivity> { row }, planViewModel, services.BuildServiceProvider(), row);
            return (dialog, workViewModel, row);
        }

        /// <summary>
        /// What the dialog changed (name, initiator, description, the resource assigned)
        /// is written to the work and its gantt row on save; a work without a Pilot task has no
        /// journal.
        /// </summary>
        [Fact]
        public async Task SavedDialogWritesPropertiesAndAssignmentsToTheWork()
        {
            var (dialog, work, row) = await OpenAsync(null);
            Resource employee = ResourceCache.GetResourceById(UserServiceDouble.Employee.ResourceId);

            dialog.WorkPropertiesViewModel.TaskName = "Design, stage 2";
            dialog.WorkPropertiesViewModel.Iniciator = employee;
            dialog.Description = "Drawings for the permit";
            dialog.WorkPropertiesViewModel.Activity.Assignments.Add(new ResourceAssignment(new SimpleGanttResource { ResourceID = employee.ResourceId.Serialize(), ResourceName = employee.Name }, 50));
            dialog.SaveChanges();

            Assert.Null(dialog.TaskJournalViewModel);
            Assert.Equal("Design, stage 2", work.TaskName);
            Assert.Equal(employee.ResourceId, work.Iniciator.ResourceId);
            Assert.Equal("Drawings for the permit", work.Description);
            Assert.Equal(50, Assert.Single(row.Assignments).AllocationUnits);
        }

        /// <summary>
        /// A work linked to a Pilot task takes the task's text as its description and opens the
        /// task's journal; in hours reporting a record added in the journal tab raises the real
        /// effort on the properties page, and the journal and effort are saved with the work. A
        /// finished work without a finish record shows one, which is not saved.
        /// </summary>
        [Fact]
        public async Task PilotTaskJournalFeedsTheRealEffortAndIsSavedWithTheWork()
        {
            var task = new TaskInfo { Id = PilotTask, Text = "Text from Pilot", State = Elvedex.SYRELIN.Data.Models.TaskStatus.Start };
            var journal = new TaskJournal { TaskReportType = TaskReportType.RealHoursReport };
            journal.TaskJournalRecords.Add(new TaskJournalRecord { Id = new Id(Guid.NewGuid()), RecordDate = new DateTime(2024, 3, 4), RealEffortHours = 3 });
            var (dialog, work, _) = await OpenAsync((plan, w) =>
            {
                plan.TaskReportType = TaskReportType.RealHoursReport;
                w.OuterTaskId = PilotTask;
                w.RealEndTime = new DateTime(2024, 3, 6, 18, 0, 0);
            }, task, journal);

            Assert.Equal("Text from Pilot", dialog.Description);
            Assert.Equal(TimeSpan.FromHours(3), dialog.WorkPropertiesViewModel.RealEffort);
            Assert.Single(dialog.TaskJournalViewModel.TaskJournalRecords, r => r.IsFinishRecord);

            dialog.TaskJournalViewModel.TaskJournalRecords.Add(new TaskJournalRecordViewModel { RecordDate = new DateTime(2024, 3, 5), RealEffortHours = 5 });
            Assert.Equal(TimeSpan.FromHours(8), dialog.WorkPropertiesViewModel.RealEffort);
            dialog.SaveChanges();

            Assert.Equal(TimeSpan.FromHours(8), work.RealEffort);
            Assert.Equal(2, work.TaskJournal.TaskJournalRecords.Count);
            Assert.Equal(PilotTask, work.TaskJournal.TaskId);
        }

        /// <summary>
        /// Several works edited at once: an initiator they do not share shows as "leave as it
        /// is" and keeps each work's own; one chosen in the dialog is set on all of them.
        /// </summary>
        [Fact]
        public async Task SeveralWorksTakeTheInitiatorOnlyWhenOneIsChosen()
        {
            var initiated = new Work { TaskId = 1, TaskName = "Design", StartTime = new DateTime(2024, 3, 4, 9, 0, 0) };
            ShortPlanViewModel planViewModel = await ShortPlanViewModelTests.PlanAsync(PlanState.Started, null, initiated, new Work { TaskId = 2, TaskName = "Survey", StartTime = new DateTime(2024, 3, 4, 9, 0, 0) });
            Resource employee = ResourceCache.GetResourceById(UserServiceDouble.Employee.ResourceId);
            planViewModel.TaskItems[0].Model.Iniciator = employee;
            var gantt = new SimplePlanGanttModel();
            List<IPlanActivity> rows = planViewModel.TaskItems.Select(w => (IPlanActivity)new DataBoundPlanActivity(gantt, w)).ToList();

            async Task<WorkEditViewModel> OpenAsync() => await WorkEditViewModel.CreateAsync(planViewModel.TaskItems[0], ResourceCache.AllowedResourcesList,
                new SimplePlanActivity(gantt), rows, planViewModel, new ServiceCollection().BuildServiceProvider(), rows[0]);

            WorkEditViewModel dialog = await OpenAsync();
            Assert.Equal(ResourceId.Empty, dialog.WorkPropertiesViewModel.SelectedActivitiesInitiator.ResourceId);
            dialog.SaveChanges();
            Assert.Same(employee, planViewModel.TaskItems[0].Iniciator);
            Assert.Null(planViewModel.TaskItems[1].Iniciator);

            dialog = await OpenAsync();
            dialog.WorkPropertiesViewModel.SelectedActivitiesInitiator = employee;
            dialog.SaveChanges();
            Assert.All(planViewModel.TaskItems, w => Assert.Same(employee, w.Iniciator));
        }
    }
}
