/*
 * Reads and writes task effort, progress, report type and journal records kept on stored task
 * objects. Tasks are looked up through the API facade's CheckTaskObject, then edited through a
 * builder that is applied in one call. Each scalar save first compares the stored value and writes
 * only on a real difference. Journal records go through the task record service. Every synchronous
 * member throws NotSupportedException, so only the async members work.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Ascon.Pilot.SDK;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.PilotIce.Services.AsconApi;
using Elvedex.SYRELIN.PilotIce.Services.Stores;

namespace Elvedex.SYRELIN.PilotIce.Services
{
	public class TaskJournalDataSource : StoreBase, ITaskJournalDataSource, ITaskJournalDataSourceInternal
	{
		private readonly ITaskRecordService _taskRecordService;

		public TaskJournalDataSource(IAsconApiFacade asconApi, ITaskRecordService taskRecordService)
			: base(asconApi)
		{
			_taskRecordService = taskRecordService;
		}

		/// <summary>
		/// Builds a journal with defaults when the task cannot be found. Otherwise it copies
		/// effort, percent and report type from the stored object and loads its records.
		/// </summary>
		private async Task<TaskJournal> GetTaskJournalAsync(Id taskId)
		{
			var taskJournal = new TaskJournal();
			var dbTask = await AsconApi.CheckTaskObject(taskId.Value);
			taskJournal.TaskId = taskId;

			if (dbTask != null)
			{
				// Only tasks marked "attached" use their stored report type; all others are
				// treated as real-hours reports.
				bool wasAttachedProperty = dbTask.GetAttribute<string>("IsAttached") == "attached";

				taskJournal.TaskPlannedEffort = TimeSpan.FromHours(dbTask.GetAttribute<double>("PlannedEffort"));
				taskJournal.TaskReportType = wasAttachedProperty ? (TaskReportType) dbTask.GetAttribute<long>("ReportType") : TaskReportType.RealHoursReport;
				taskJournal.TaskRealEffort = TimeSpan.FromHours(dbTask.GetAttribute<double>("RealEffort"));
				taskJournal.TaskComplitePercent = dbTask.GetAttribute<double>("Percent");
				taskJournal.TaskJournalRecords = await _taskRecordService.GetTaskJournalRecords(taskId);

				// The looked-up object can carry a different id from the one requested. In that
				// case, records stored under both ids are merged into one list.
				if (dbTask.Id != taskId.Value)
				{
					var records = await _taskRecordService.GetTaskJournalRecords(new Id(dbTask.Id));
					taskJournal.TaskJournalRecords.AddRange(records);
				}
			}

			return taskJournal;
		}

		/// <summary>
		/// Delegates to the private overload without passing the token on.
		/// </summary>
		public async Task<TaskJournal> GetTaskJournalAsync(Id taskId, CancellationToken cancellationToken)
		{
			return await GetTaskJournalAsync(taskId);
		}

		/// <summary>
		/// Records are saved first, then the percent. Real effort is written only for real-hours
		/// reports, so other report types leave the stored RealEffort untouched.
		/// </summary>
		public async Task SaveTaskJournalToDataBaseAsync(Id taskId, TaskJournal taskJournal)
		{
			await SaveTaskJournalRecords(taskJournal);
			await SaveTaskComplitePercentAsync(taskId, taskJournal.TaskComplitePercent);
			
			if (taskJournal.TaskReportType == TaskReportType.RealHoursReport)
			{
				await SaveTaskRealEffortAsync(taskId, taskJournal.TaskRealEffort.TotalHours);
			}
		}

		private async Task SaveTaskJournalRecords(TaskJournal taskJournal)
		{
			foreach (var taskRecord in taskJournal.TaskJournalRecords)
			{
				// An empty id marks a record never stored, so it is created; stored records are
				// sent only when flagged as modified.
				if (taskRecord.Id.Value == Guid.Empty)
				{
					await _taskRecordService.CreateTaskJournalRecordAsync(taskRecord);
				}
				else if (taskRecord.IsModified)
				{
					await _taskRecordService.UpdateTaskJournalRecordAsync(taskRecord);
					// The flag is cleared after a successful update so a repeat save does not send
					// the record again.
					taskRecord.IsModified = false;
				}
			}

			foreach (var taskRecord in taskJournal.RemovedTaskJournalRecords)
			{
				// Removed records that were never stored have no row to delete and are just
				// dropped.
				if (taskRecord.Id.Value != Guid.Empty)
				{
					await _taskRecordService.DeleteTaskJournalRecordAsync(taskRecord.Id);
				}
			}
			// Clearing after the loop keeps a second save from repeating the deletes.
			taskJournal.RemovedTaskJournalRecords.Clear();
		}

		public async Task<double> GetTaskPlannedEffortAsync(Id taskId)
		{
			var dbTask = await AsconApi.CheckTaskObject(taskId.Value);
			// A task that cannot be found reads as 0, as do the other getters below.
			return dbTask?.GetAttribute<double>("PlannedEffort") ?? 0;
		}

		public async Task<double> GetTaskComplitePercentAsync(Id taskId)
		{
			var dbTask = await AsconApi.CheckTaskObject(taskId.Value);
			return dbTask?.GetAttribute<double>("Percent") ?? 0;
		}

		public async Task SaveTaskPlannedEffortAsync(Id taskId, double plannedEffortHours)
		{
			var dbTask = await AsconApi.CheckTaskObject(taskId.Value);
			if (dbTask == null)
				return;

			var plannedEfforten = dbTask.GetAttribute<double>("PlannedEffort");
			// Differences under 0.0001 hours count as equal, e.g. saving 2.50005 over a stored 2.5
			// writes nothing.
			if (Math.Abs(plannedEffortHours - plannedEfforten) < 0.0001)
				return;

			var builder = AsconApi.EditObject(dbTask);
			builder.SetAttribute("PlannedEffort", plannedEffortHours);
			AsconApi.Apply(builder);
		}

		public async Task SaveTaskComplitePercentAsync(Id taskId, double complitePercent)
		{
			var dbTask = await AsconApi.CheckTaskObject(taskId.Value);
			if (dbTask == null)
				return;

			var currentPercent = dbTask.GetAttribute<double>("Percent");
			if (Math.Abs(complitePercent - currentPercent) < 0.0001)
				return;

			var builder = AsconApi.EditObject(dbTask);
			builder.SetAttribute("Percent", complitePercent);
			AsconApi.Apply(builder);
		}

		public async Task<double> GetTaskRealEffortAsync(Id taskId)
		{
			var dbTask = await AsconApi.CheckTaskObject(taskId.Value);
			return dbTask?.GetAttribute<double>("RealEffort") ?? 0;
		}

		public async Task SaveTaskRealEffortAsync(Id taskId, double realEffortHours)
		{
			var dbTask = await AsconApi.CheckTaskObject(taskId.Value);
			if (dbTask == null)
				return;

			var taskRealEfforten = dbTask.GetAttribute<double>("RealEffort");
			if (Math.Abs(realEffortHours - taskRealEfforten) < 0.0001)
				return;

			var builder = AsconApi.EditObject(dbTask);
			builder.SetAttribute("RealEffort", realEffortHours);
			AsconApi.Apply(builder);
		}

		public async Task<TaskReportType> GetTaskReportTypeAsync(Id taskId)
		{
			var dbTask = await AsconApi.CheckTaskObject(taskId.Value);
			// A missing task gives report type value 0. The type is read back as long but written
			// as int.
			var reportType = dbTask?.GetAttribute<long>("ReportType") ?? 0;
			return (TaskReportType) reportType;
		}

		public async Task<bool> GetAttachedAsync(Id taskId)
		{
			var dbTask = await AsconApi.CheckTaskObject(taskId.Value);
			var attached = dbTask?.GetAttribute<string>("IsAttached") == "attached";
			return attached;
		}

		public async Task SaveTaskReportTypeAsync(Id taskId, TaskReportType taskReportType)
		{
			var dbTask = await AsconApi.CheckTaskObject(taskId.Value);
			if (dbTask == null)
				return;

			var currentTaskReportType = (TaskReportType) dbTask.GetAttribute<long>("ReportType");
			if (taskReportType == currentTaskReportType)
				return;

			var builder = AsconApi.EditObject(dbTask);
			builder.SetAttribute("ReportType", (int) taskReportType);
			AsconApi.Apply(builder);
		}

		public async Task SetTaskWasAttachedPropertyAsync(Id taskId, bool wasAttached, string planId = null, string workId = null, Id? projectId = null)
		{
			// The builder is always created, but it is applied only if at least one of the checks
			// below changed something.
			var canApply = false;
			var dbTask = await AsconApi.CheckTaskObject(taskId.Value);
			if (dbTask == null)
				return;

			var builder = AsconApi.EditObject(dbTask);
			// Setting marks the task with the string "attached"; clearing removes the attribute
			// rather than storing another value.
			if (wasAttached && dbTask.GetAttribute<string>("IsAttached") != "attached")
			{
				canApply = true;
				builder.SetAttribute("IsAttached", "attached");
			}
			else if (!wasAttached && dbTask.GetAttribute<string>("IsAttached") == "attached")
			{
				canApply = true;
				builder.RemoveAttribute("IsAttached");
			}
			
			// A null or empty plan or work id leaves the stored value as is; these ids can be set
			// here but never cleared.
			if (!string.IsNullOrEmpty(planId) && dbTask.GetAttribute<string>("PlanId") != planId)
			{
				canApply = true;
				builder.SetAttribute("PlanId", planId);
			}
			
			if (!string.IsNullOrEmpty(workId) && dbTask.GetAttribute<string>("WorkId") != workId)
			{
				canApply = true;
				builder.SetAttribute("WorkId", workId);
			}

			if (canApply)
			{
				AsconApi.Apply(builder);
			}
		}

		public TaskJournal GetTaskJournal(Id taskId)
		{
			throw new NotSupportedException();
		}
	
		public void SaveTaskJournalToDataBase(Id taskId, TaskJournal taskJournal)
		{
			throw new NotSupportedException();
		}

		public double GetTaskPlannedEffort(Id taskId)
		{
			throw new NotSupportedException();
		}

		public double GetTaskComplitePercent(Id taskId)
		{
			throw new NotSupportedException();
		}

		public void SaveTaskPlannedEffort(Id taskId, double plannedEffortHours)
		{
			throw new NotSupportedException();
		}

		public void SaveTaskComplitePercent(Id taskId, double complitePercent)
		{
			throw new NotSupportedException();
		}

		public double GetTaskRealEffort(Id taskId)
		{
			throw new NotSupportedException();
		}

		public void SaveTaskRealEffort(Id taskId, double realEffortHours)
		{
			throw new NotSupportedException();
		}

		public TaskReportType GetTaskReportType(Id taskId)
		{
			throw new NotSupportedException();
		}

		public bool IsAttachedTask(Id taskId)
		{
			throw new NotSupportedException();
		}

		public void SaveTaskReportType(Id taskId, TaskReportType taskReportType)
		{
			throw new NotSupportedException();
		}

		public void SetTaskWasAttachedProperty(Id taskId, bool wasAttached)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Has an empty body, so calling it changes nothing.
		/// </summary>
		public void ConvertPlanTaskJournalsToAppliynLtkMode(Plan plan)
		{
		}

		public Task DeleteTaskJournalAsync(Id taskId)
		{
			throw new NotSupportedException();
		}
	}
}
