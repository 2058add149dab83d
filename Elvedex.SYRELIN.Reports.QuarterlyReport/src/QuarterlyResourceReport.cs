/*
 * Builds a per-department summary sheet for the period from StartTime to EndTime.
 * PrepareReportData first collects current, finished and archived plans. It then expands each
 * selected resource into itself plus the descendants not dismissed before StartTime, and computes
 * one QuarterlyReportRecord and one matching log record per department. PrepareData turns those
 * records into the base class's columns and rows, adds a SUM footer and writes the log records as
 * JSON to a text file. PrepareReportData must finish before PrepareData, because row generation
 * reads _reportRecords, which only InitRecords creates.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Markup;
using ClosedXML.Excel;
using XLCellValues = ClosedXML.Excel.XLDataType;
using Microsoft.Extensions.DependencyInjection;
using Ru.SYRELIN.Localization.Properties;
using Elvedex.Common.ReportServices;
using Elvedex.SYRELIN.Application.ViewModel;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Common.Helpers;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.Data.Models.Log.EventTypes;
using Elvedex.SYRELIN.DatabaseCache;
using Elvedex.SYRELIN.Reports.BaseReport;
using Resource = Elvedex.SYRELIN.Data.Models.Resource;
using System.Windows.Controls;
using Newtonsoft.Json;
using Elvedex.SYRELIN.Data;
using Elvedex.SYRELIN.Data.Models.Log;
using Task = System.Threading.Tasks.Task;

namespace Elvedex.SYRELIN.Reports.QuarterlyReport
{
    /// <summary>
    /// Exported to MEF as an IReport; the importing constructor receives the shared
    /// PlanListViewModel and resolves the event log and task record services from its service
    /// provider.
    /// </summary>
    [Export(typeof(IReport))]
    public class QuarterlyResourceReport : HorizontalReportBase
    {
        private IXLWorksheet _ws;
        private int _totalColumns;
        private UserControl _reportView;
        private int _row = 1;
        private readonly PlanListViewModel _planListViewModel;
        private readonly IEventLogService _eventLogService;
        private readonly ITaskRecordService _taskRecordService;
        /// <summary>
        /// Maps each selected department to its own ResourceId followed by the ids of the
        /// descendants kept by GetAllChilds; the dictionary's iteration order decides the order of
        /// report rows.
        /// </summary>
        private readonly Dictionary<Resource, List<ResourceId>> _resourceChildsDictionary = new Dictionary<Resource, List<ResourceId>>();
        /// <summary>
        /// Activity assignment events per work GuidId, fetched on first use by IsEmptyWorkState so
        /// each work is queried once per instance, across all departments.
        /// </summary>
        private readonly Dictionary<Guid, List<EventLogRecord>> _worksLogs = new Dictionary<Guid, List<EventLogRecord>>();

        private List<ShortPlanViewModel> _allPlans;

        /// <summary>
        /// Both lists get one entry per department, added together in the same order: the first
        /// feeds the sheet rows, the second the JSON log.
        /// </summary>
        private List<QuarterlyReportRecord> _reportRecords;
        private List<QuarterlyReportLogRecord> _reportLogRecords;

        [ImportingConstructor]
        public QuarterlyResourceReport([Import(typeof(PlanListViewModel))] PlanListViewModel planListViewModel)
        {
            _planListViewModel = planListViewModel;
            // Both services are resolved once here and reused for every plan and work checked.
            _eventLogService = planListViewModel.Services.GetService<IEventLogService>();
            _taskRecordService = planListViewModel.Services.GetService<ITaskRecordService>();
        }

        public override string Description => Resources.QuarterlyReport;
        /// <summary>
        /// The view and its view model are created on first access, and the same instance is
        /// returned afterwards.
        /// </summary>
        public override object ReportView => _reportView ?? (_reportView = new ReportView(new ReportViewModel(this)));
        /// <summary>
        /// Guids of plans already found active; IsActivePlanState returns true for them without
        /// rechecking dates, and entries are kept for the life of the instance.
        /// </summary>
        private readonly HashSet<Guid> _activePlans = new HashSet<Guid>();
        public IEnumerable<Resource> SelectedResources { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }

        /// <summary>
        /// Order matters: GetActivePlans filters _allPlans and InitRecords walks
        /// _resourceChildsDictionary, so both must be filled before InitRecords runs.
        /// </summary>
        public override async Task PrepareReportData()
        {
            await InitAllPlans();
            InitResourceChilds();
            await InitRecords();
        }

        /// <summary>
        /// These flags are read by the base class to freeze the header and enable an autofilter;
        /// columns and rows are built from records computed earlier by PrepareReportData, and the
        /// log file is written last.
        /// </summary>
        protected override void PrepareData(IProgressReporter progressReporter, IReportInfo reportInfo, int progressStart, int progressEnd)
        {
            _isHeaderFreeze = true;
            _showAutoFilter = true;

            _columns = GenerateColumns();
            _rows = GenerateRows();

            Log();
        }

        private async Task InitAllPlans()
        {
            _allPlans = new List<ShortPlanViewModel>();
            // ActualPlans is read from the type rather than the injected instance, while finished
            // and archived plans are awaited from the instance; plans from all three lists are
            // considered.
            _allPlans.AddRange(PlanListViewModel.ActualPlans);
            _allPlans.AddRange(await _planListViewModel.GetFinishedPlansAsync());
            _allPlans.AddRange(await _planListViewModel.GetArchivedPlansAsync());
        }

        private async Task InitTaskJournalRecords()
        {
        }

        private void InitResourceChilds()
        {
            // With no selection the dictionary stays empty, so neither data rows nor a total row
            // are produced.
            if (SelectedResources == null)
                return;
            
            foreach (var r in SelectedResources)
            {
                // The cached instance found by id becomes the key, so its Resources children drive
                // GetAllChilds; ids missing from the cache are skipped.
                Resource resource = ResourceCache.GetResourceById(r.ResourceId);
                if(resource == null)
                    continue;
                // A department selected twice still gets only one row.
                if(_resourceChildsDictionary.ContainsKey(resource))
                    continue;
                // Only departments dismissed before StartTime are dropped; one dismissed during or
                // after the period still gets a row.
                if (resource.IsDismissed && resource.DismissalDate < StartTime)
                    continue;

                _resourceChildsDictionary.Add(resource, new List<ResourceId>());
                _resourceChildsDictionary[resource].AddRange(GetAllChilds(resource));
            }
        }

        /// <summary>
        /// Builds a depth-first list with the resource itself first, then each child's own list; a
        /// child dismissed before StartTime is dropped together with its whole subtree. Example: A
        /// with children B (dismissed before the period) and C, where C has child D, gives A, C, D.
        /// </summary>
        private List<ResourceId> GetAllChilds(Resource resource)
        {
            var result = new List<ResourceId> {resource.ResourceId};

            if (!resource.HasChild)
                return result;

            foreach (var child in resource.Resources)
            {
                // Same dismissal rule as for selected departments.
                if(child.IsDismissed && child.DismissalDate < StartTime)
                    continue;
                result.AddRange(GetAllChilds(child));
            }

            return result;
        }

        private async Task InitRecords()
        {
            _reportRecords = new List<QuarterlyReportRecord>();
            _reportLogRecords = new List<QuarterlyReportLogRecord>();

            // Each department is computed independently from its own id list, so a plan or user
            // under nested selected departments counts in each of their rows.
            foreach (var item in _resourceChildsDictionary)
            {
                // Plans whose author id is anywhere in the department's subtree and that
                // IsActivePlanState accepts for the period.
                var activePlans = await GetActivePlans(item.Value);
                var activeWorks = new List<WorkViewModel>();
                var emptyWorks = new List<WorkViewModel>();
                // Both lists are filled in place, and a single work can land in both.
                await GetActiveAndEmptyWorks(activePlans, activeWorks, emptyWorks);
                
                var activeUsers = GetActiveUsers(item.Value);
                // Built from the resources assigned to the active works and deduplicated by id;
                // these are not restricted to the department's subtree.
                var assignActiveUsers = GetAssignedActiveUsers(activeWorks);
                // Only users whose journal effort in the period sums to more than zero are
                // included, with their hours as the values.
                var reportedUsers = await GetReportedUsers(activeUsers);

                var greenIndicatorList = new List<ShortPlanViewModel>();
                var yellowIndicatorList = new List<ShortPlanViewModel>();
                var redIndicatorList = new List<ShortPlanViewModel>();
                var vinousIndicatorList = new List<ShortPlanViewModel>();
                // Each plan with at least one work that CountPercent can measure is added to
                // exactly one of the four lists.
                CountIndicatorPercent(activeWorks, greenIndicatorList, yellowIndicatorList, redIndicatorList, vinousIndicatorList);

                var desertClockList = CountDesertClockIndicator(activePlans);
                var greenCircleList = CountGreenCircleIndicator(activePlans);

                // Holds only counts; the log record below keeps the underlying plans, works and
                // names.
                var record = new QuarterlyReportRecord
                {
                    ActivePlans = activePlans.Count,
                    ActiveWorks = activeWorks.Count,
                    EmptyWorks = emptyWorks.Count,
                    ActiveResources = activeUsers.Count,
                    AmountResources = assignActiveUsers.Count,
                    ReportedResources = reportedUsers.Count,
                    ResourceEffort = reportedUsers.Count > 0 ? reportedUsers.Values.Sum() : 0,
                    Resource = item.Key,
                    QuarterlyReportIndicators = new QuarterlyReportIndicators
                    {
                        GreenPercent = greenIndicatorList.Count,
                        YellowPercent = yellowIndicatorList.Count,
                        RedPercent = redIndicatorList.Count,
                        VinousPercent = vinousIndicatorList.Count,
                        DesertClock = desertClockList.Count,
                        GreenClock = greenCircleList.Count
                    }
                };

                // Holds models and names for the JSON log; reported users are grouped by name, so
                // two resources with the same name merge into one entry with their hours added.
                var logRecord = new QuarterlyReportLogRecord
                {
                    ActivePlans = activePlans.Select(p => p.Model).ToList(),
                    ActiveWorks = activeWorks.Select(w => w.Model).ToList(),
                    EmptyWorks = emptyWorks.Select(w => w.Model).ToList(),
                    ActiveResources = activeUsers.Select(r => r.Name).ToList(),
                    AmountResources = assignActiveUsers.Select(r => r.Name).ToList(),
                    ReportedResources = reportedUsers.Select(x => new KeyValuePair<string, double>(x.Key.Name, x.Value)).GroupBy(pair => pair.Key).ToDictionary(g => g.Key, g => g.Sum(pair => pair.Value)),
                    Resource = item.Key.Name,
                    QuarterlyReportIndicators = new QuarterlyReportLogIndicators
                    {
                        GreenPercent = greenIndicatorList.Select(p => p.Model).ToList(),
                        YellowPercent = yellowIndicatorList.Select(p => p.Model).ToList(),
                        RedPercent = redIndicatorList.Select(p => p.Model).ToList(),
                        VinousPercent = vinousIndicatorList.Select(p => p.Model).ToList(),
                        DesertClock = desertClockList.Select(p => p.Model).ToList(),
                        GreenClock = greenCircleList.Select(p => p.Model).ToList()
                    }
                };
                _reportRecords.Add(record);
                _reportLogRecords.Add(logRecord);
            }
        }

        /// <summary>
        /// A plan qualifies when its AutorId is among the given ids and IsActivePlanState accepts
        /// it; the id check is a linear search of the list.
        /// </summary>
        private async Task<List<ShortPlanViewModel>> GetActivePlans(List<ResourceId> childs)
        {
            var result = new List<ShortPlanViewModel>();

            foreach (var plan in _allPlans)
            {
                if(!childs.Contains(plan.Model.AutorId))
                    continue;

                bool isActivePlan = await IsActivePlanState(plan, StartTime, EndTime);
                if (isActivePlan)
                    result.Add(plan);
            }

            return result;
        }

        /// <summary>
        /// Every task item of every plan goes through both checks independently; parent and
        /// unplanned works fail both.
        /// </summary>
        private async Task GetActiveAndEmptyWorks(List<ShortPlanViewModel> plans, List<WorkViewModel> activeWorks, List<WorkViewModel> emptyWorks)
        {
            foreach (var plan in plans)
            {
                foreach (var taskItem in plan.TaskItems)
                {
                    bool isActiveWork = await IsActiveWorkState(taskItem);
                    if (isActiveWork)
                    {
                        activeWorks.Add(taskItem);
                    }

                    bool isEmptyWork = await IsEmptyWorkState(taskItem);
                    if (isEmptyWork)
                    {
                        emptyWorks.Add(taskItem);
                    }
                }
            }
        }

        /// <summary>
        /// Turns subtree ids into cached resources and keeps only those flagged IsEmployee; ids
        /// absent from the cache are skipped.
        /// </summary>
        private List<Resource> GetActiveUsers(List<ResourceId> childs)
        {
            var result = new List<Resource>();

            foreach (var child in childs)
            {
                var user = ResourceCache.GetResourceById(child);
                if(user == null)
                    continue;
                if (!user.IsEmployee)
                    continue;

                // Active means employed at some time in the period, as for departments above: one
                // dismissed during or after it is counted.
                if (!user.IsDismissed || user.DismissalDate >= StartTime)
                    result.Add(user);
            }

            return result;
        }

        private List<Resource> GetAssignedActiveUsers(List<WorkViewModel> activeWorks)
        {
            // Null assignments are dropped, and for each ResourceId only the first resource object
            // met is kept, so a person assigned to several works counts once.
            return activeWorks.Select(w => w.Resource)
                .Where(r => r != null).GroupBy(r => r.ResourceId).Select(g => g.First()).ToList();
        }

        private async Task<Dictionary<Resource, double>> GetReportedUsers(List<Resource> activeUsers)
        {
            // A single service call covers all users, and the records are then split per creator
            // in memory.
            List<TaskJournalRecord> taskJournalRecords = await _taskRecordService.GetJournalRecordsForDate(StartTime, EndTime, activeUsers.Select(user => user.ResourceId));
            var result = new Dictionary<Resource, double>();

            foreach (var activeUser in activeUsers)
            {
                // Skips a user that appears twice in the input.
                if(result.ContainsKey(activeUser))
                    continue;

                var reportingRecords = taskJournalRecords.Where(r => r.RecordCreatorId == activeUser.ResourceId).ToList();
                if(!reportingRecords.Any())
                    continue;

                // Example: records of 3.5 and 4.5 real hours give 8; a user whose records sum to
                // zero or less is left out.
                var efforts = reportingRecords.Select(r => r.RealEffortHours).Sum();
                if(efforts > 0)
                {
                    result.Add(activeUser, efforts);
                }
            }

            return result;
        }

        /// <summary>
        /// A plan is active if its overall span overlaps the given period or, failing that, if any
        /// of its works is active; a plan whose SaveId is not a Guid is never active.
        /// </summary>
        private async Task<bool> IsActivePlanState(ShortPlanViewModel plan, DateTime startDate, DateTime endTime)
        {
            if(!Guid.TryParse(plan.SaveId, out var planGuid))
                return false;

            if (_activePlans.Contains(planGuid))
                return true;

            // State-change events; the earliest switch to running and the earliest switch to
            // completed frame the run period.
            var planEvents = await _eventLogService.GetPlanStateEvents(new Id(planGuid));

            DateTime? startRunningDate = null;
            DateTime endRunningDate = DateTime.MinValue;
            var startRunningDates = planEvents.Where(log => ((PlanStateEventType) log.Event).NewPlanState == PlanStateType.IsRunning)
                .Select(log => log.CreationDate).ToList();
            // A running event opens the run with an open end unless a completion event closes it
            // below; with no running event the end stays MinValue unless a completion exists.
            if (startRunningDates.Any())
            {
                startRunningDate = startRunningDates.Min();
                endRunningDate = DateTime.MaxValue;
            }
            var endRunningDates = planEvents.Where(log => ((PlanStateEventType) log.Event).NewPlanState == PlanStateType.IsCompleted)
                .Select(log => log.CreationDate).ToList();
            if (endRunningDates.Any())
            {
                endRunningDate = endRunningDates.Min();
            }

            // Missing dates become MaxValue so they never win the minimum; if no start date is
            // known at all, the minimum is MaxValue.
            var minStartPlanDate = new[] {plan.BaseStartTime ?? DateTime.MaxValue, plan.ProjectRealStartTime ?? DateTime.MaxValue, plan.TasksStartTime ?? DateTime.MaxValue, startRunningDate ?? DateTime.MaxValue}.Min();
            // Missing end dates also become MaxValue, so one unknown end leaves the plan's end
            // open; the run end enters as is, which is MinValue when no state event set it.
            var maxEndPlanDate = new[] {plan.BaseEndTime ?? DateTime.MaxValue, plan.ProjectRealEndTime ?? DateTime.MaxValue, plan.TasksEndTime ?? DateTime.MaxValue, endRunningDate}.Max();

            // Rejects plans with no known start, since their minimum is MaxValue and cannot lie
            // below the end.
            if (minStartPlanDate >= maxEndPlanDate)
                return false;

            // Inclusive overlap test: the period and the plan span share at least one instant when
            // each one starts no later than the other ends.
            if (startDate <= maxEndPlanDate && endTime >= minStartPlanDate)
            {
                _activePlans.Add(planGuid);
                return true;
            }

            // Fallback for plans whose own dates miss the period; each work checked here can await
            // a journal query.
            foreach (var taskItem in plan.TaskItems)
            {
                bool isActiveWork = await IsActiveWorkState(taskItem);
                if (isActiveWork)
                {
                    _activePlans.Add(planGuid);
                    return true;
                }
            }

            if(plan.State == PlanState.Archived || plan.State == PlanState.Finished)
                return false;

            return false;
        }

        /// <summary>
        /// The planned span runs from StartTime over the duration converted with the plan schedule.
        /// Journal entries and a real start can move the start earlier, a real end can move the end
        /// later, and a started but unfinished work has an open end.
        /// </summary>
        private async Task<bool> IsActiveWorkState(WorkViewModel work)
        {
            if (work.IsParent)
                return false;
            if(work.IsUnplannedWork)
                return false;

            var minStartDate = work.StartTime;

            DateTime maxEndDate;
            try
            {
                // If this throws ArgumentOutOfRangeException, the calendar days of the duration
                // are tried instead, and if that also throws, the end is treated as open.
                maxEndDate = work.StartTime.AddDays(work.Duration.GetDays(work.StartTime, work.ParentPlan.Shedule));
            }
            catch (System.ArgumentOutOfRangeException)
            {
                try
                {
                    maxEndDate = work.StartTime.AddDays(work.Duration.TotalDays);
                }
                catch (System.ArgumentOutOfRangeException)
                {
                    maxEndDate = DateTime.MaxValue;
                }
            }

            // Journal records are looked up only for works with a real effort and an outer task
            // id; the earliest record date can pull the start earlier.
            if (work.RealEffort.HasValue && work.HasOuterTaskId)
            {
                var records = await _taskRecordService.GetTaskJournalRecords(work.GetOuterTaskId().Value);
                if (records.Any())
                {
                    var minJournalDate = records.Select(r => r.RecordDate).Min();
                    if(minJournalDate < minStartDate)
                        minStartDate = minJournalDate;
                }
            }

            // Takes the earlier of the current start and the real start. Example: planned start on
            // day 10, first journal entry on day 9 and real start on day 8 give day 8.
            minStartDate = work.RealStartTime.HasValue ? minStartDate > work.RealStartTime.Value ? work.RealStartTime.Value : minStartDate : minStartDate;
            // With a real start, a real end extends the end only if it is later than the planned
            // end, and no real end makes the end MaxValue, so any period ending on or after the
            // start overlaps.
            maxEndDate = work.RealStartTime.HasValue ? work.RealEndTime.HasValue ? work.RealEndTime.Value > maxEndDate ? work.RealEndTime.Value : maxEndDate : DateTime.MaxValue : maxEndDate;

            // Same inclusive overlap test as for plans, but against the report's own period
            // properties rather than parameters.
            return StartTime <= maxEndDate && EndTime >= minStartDate;
        }

        /// <summary>
        /// Unlike IsActiveWorkState, only planned dates decide the overlap, and real dates and journal
        /// entries are ignored.
        /// </summary>
        private async Task<bool> IsEmptyWorkState(WorkViewModel work)
        {
            if (work.IsParent)
                return false;
            if(work.IsUnplannedWork)
                return false;

            var minStartDate = work.StartTime;
            DateTime maxEndDate;
            try
            {
                maxEndDate = work.StartTime.AddDays(work.Duration.GetDays(work.StartTime, work.ParentPlan.Shedule));
            }
            catch (System.ArgumentOutOfRangeException)
            {
                try
                {
                    maxEndDate = work.StartTime.AddDays(work.Duration.TotalDays);
                }
                catch (System.ArgumentOutOfRangeException)
                {
                    maxEndDate = DateTime.MaxValue;
                }
            }
            // Works whose planned span misses the period are never empty.
            if(StartTime > maxEndDate || EndTime < minStartDate)
                return false;

            if (!_worksLogs.ContainsKey(work.GuidId))
            {
                var workLogs = await _eventLogService.GetActivityAssignmentEvents(work.GuidId);
                _worksLogs.Add(work.GuidId, workLogs);
            }

            // A work with no assignee and no assignment history counts as empty without looking
            // further.
            if(work.Resource == null && !_worksLogs[work.GuidId].Any())
                return true;

            // Keeps the events up to EndTime that either unassign the work or assign it from an
            // empty state, ordered oldest first.
            var logs = _worksLogs[work.GuidId].Where(x =>
            {
                if (x.CreationDate > EndTime)
                    return false;
                if (((ActivityAssignmentEventType)x.Event)?.NewResourceId == ResourceId.Empty
                    || ((ActivityAssignmentEventType) x.Event)?.InitialResourceId == ResourceId.Empty)
                    return true;
                return false;
            }).OrderBy(x => x.CreationDate).ToList();

            // The flag is set by an unassignment before StartTime and cleared by any assignment
            // from empty, and the method returns false once an event after StartTime is met with
            // the flag clear. Example: unassigned before the period and assigned during it gives
            // false; unassigned before the period with no later assignment up to EndTime gives
            // true; no matching events gives false.
            bool isFirstLogEmptyAssignment = false;
            foreach (var log in logs)
            {

                if (((ActivityAssignmentEventType) log.Event)?.NewResourceId == ResourceId.Empty && log.CreationDate < StartTime)
                {
                    isFirstLogEmptyAssignment = true;
                }
                else if (((ActivityAssignmentEventType) log.Event)?.InitialResourceId == ResourceId.Empty)
                {
                    isFirstLogEmptyAssignment = false;
                }

                if (!isFirstLogEmptyAssignment && log.CreationDate > StartTime)
                    return false;
            }

            return isFirstLogEmptyAssignment;
        }

        /// <summary>
        /// Active works are grouped by their ParentPlan object, and each plan is classified by the
        /// largest non-negative deviation among its leaf works.
        /// </summary>
        private void CountIndicatorPercent(List<WorkViewModel> activeWorks, List<ShortPlanViewModel> green, List<ShortPlanViewModel> yellow, List<ShortPlanViewModel> red, List<ShortPlanViewModel> vinous)
        {
            var result = activeWorks.GroupBy(w => w.ParentPlan);

            foreach (var group in result)
            {
                var workPointList = group.Where(t => !t.IsParent).Select(CountPercent).Where(p => p >= 0).ToList();
                if(!workPointList.Any())
                    continue;
                var percent = workPointList.Max();

                // Thresholds are 0 for green, 1 to 20 for yellow, 21 to 50 for red and above 50
                // for vinous. Example: maxima of 0, 15, 35 and 80 fall into green, yellow, red and
                // vinous.
                if (percent == 0)
                {
                    green.Add(group.Key);
                    continue;
                }
                if (percent <= 20)
                {
                    yellow.Add(group.Key);
                    continue;
                }
                if (percent <= 50)
                {
                    red.Add(group.Key);
                    continue;
                }
                vinous.Add(group.Key);
            }
        }

        /// <summary>
        /// A plan qualifies when none of its leaf planned works is missing a real end, which
        /// includes a plan that has no such works at all.
        /// </summary>
        private List<ShortPlanViewModel> CountGreenCircleIndicator(List<ShortPlanViewModel> activePlans)
        {
            var result = new List<ShortPlanViewModel>();
            foreach (var plan in activePlans)
            {
                var works = plan.TaskItems.Where(t => !t.IsParent && !t.IsUnplannedWork && !t.RealEndTime.HasValue).ToList();
                if(works.Any())
                    continue;

                result.Add(plan);
            }

            return result;
        }

        /// <summary>
        /// A plan qualifies when it has at least one unfinished leaf planned work and every one of
        /// them starts after EndTime, so none of them was due to start within the period.
        /// </summary>
        private List<ShortPlanViewModel> CountDesertClockIndicator(List<ShortPlanViewModel> activePlans)
        {
            var result = new List<ShortPlanViewModel>();
            foreach (var plan in activePlans)
            {
                var works = plan.TaskItems.Where(t => !t.IsParent && !t.IsUnplannedWork && !t.RealEndTime.HasValue && t.StartTime <= EndTime).ToList();
                var providingWorks = plan.TaskItems.Where(t => !t.IsParent && !t.IsUnplannedWork && !t.RealEndTime.HasValue && t.StartTime > EndTime).ToList();
                if (!works.Any() && providingWorks.Any())
                    result.Add(plan);
            }

            return result;
        }

        /// <summary>
        /// Returns -1 for a work without a real start. Otherwise it computes a duration deviation
        /// and an effort deviation as percentages of the planned values and returns the smaller
        /// one, rounded. If neither can be computed it returns 0, and if only one can, the other's
        /// -1 is the smaller and is returned.
        /// </summary>
        private int CountPercent(WorkViewModel work)
        {
            double firstPercent = -1;
            double secondPercent = -1;

            if (work.RealStartTime == null)
                return -1;

            DateTime projectEndTime;
            try
            {
                projectEndTime = work.StartTime.AddDays(work.Duration.GetDays(work.StartTime, work.ParentPlan.Shedule));
            }
            catch (System.ArgumentOutOfRangeException)
            {
                try
                {
                    projectEndTime = work.StartTime.AddDays(work.Duration.TotalDays);
                }
                catch (System.ArgumentOutOfRangeException)
                {
                    projectEndTime = DateTime.MaxValue;
                }
            }
            // An unfinished work whose planned end is before EndTime is measured as if it ended at
            // EndTime; one still within its plan gets MinValue, which skips the duration
            // percentage.
            var realEndTime = work.RealEndTime ?? (projectEndTime < EndTime ? EndTime : DateTime.MinValue);

            if (realEndTime > DateTime.MinValue)
            {
                var projectDuration = (projectEndTime - work.StartTime).TotalHours;
                var realDuration = (realEndTime - work.RealStartTime.Value).TotalHours;
                // Example: 240 planned hours against 288 real hours gives 100 × 48 / 240 = 20.
                firstPercent = 100 * Math.Abs(projectDuration - realDuration) / projectDuration;
            }

            if (work.RealEffort != null)
            {
                // Example: a planned effort of 50 hours against 60 real hours gives 20.
                secondPercent = 100 * Math.Abs(work.Effort - work.RealEffort.Value.TotalHours) / work.Effort;
            }

            if (Equals(firstPercent, secondPercent) && firstPercent == -1)
                return 0;

            // Example: a duration deviation of 20 and an effort deviation of 35 give 20.
            return (int)Math.Round(secondPercent < firstPercent ? secondPercent : firstPercent);
        }

        /// <summary>
        /// Bold, centred, 8 point header style, typed as text unless another type is passed.
        /// </summary>
        private ReportSheetCellOptions GetHeaderStyleOptions(XLCellValues cellType = XLCellValues.Text)
        {
            return new ReportSheetCellOptions
            {
                HorizontalAlign = ReportSheetCellHorizontalAlign.Center,
                VerticalAlign = ReportSheetCellVerticalAlign.Center,
                Rotation = ReportSheetCellRotation.None,
                IsBold = true,
                FontSize = 8,
                FontName = "Calibri",
                BackgroundColor = XLColor.White,
                CellType = cellType,
            };
        }

        private ReportSheetCellOptions GetRowStyleOptions()
        {
            return new ReportSheetCellOptions
            {
                HorizontalAlign = ReportSheetCellHorizontalAlign.Center,
                VerticalAlign = ReportSheetCellVerticalAlign.Center,
                Rotation = ReportSheetCellRotation.None,
                IsBold = false,
                FontSize = 8,
                FontName = "Calibri",
                BackgroundColor = XLColor.White,
            };
        }

        /// <summary>
        /// Keys here must match those used in SetReportSheetRowValue and SetReportSheetRowStyle,
        /// and their order fixes the column numbers that SetReportSheetRowSum hard-codes, from
        /// Resource as column 1 to GreenClock as column 15; each column gets its own copy of the
        /// options.
        /// </summary>
        private IEnumerable<ReportSheetColumn> GenerateColumns()
        {
            var builder = new ReportSheetHeaderBuilder();

            var cellOptions = GetHeaderStyleOptions();
            builder.AddColumn("Подразделения", "Resource", cellOptions.Copy(), false);
            builder.AddColumn("Проекты", "ActivePlans", cellOptions.Copy(), false);
            builder.AddColumn("Все активные задачи", "ActiveWorks", cellOptions.Copy(), false);
            builder.AddColumn("Задачи без назначений", "EmptyWorks", cellOptions.Copy(), false);
            builder.AddColumn("Задач на проект", "AmountWorks", cellOptions.Copy(), false);
            builder.AddColumn("Активных исполнителей", "ActiveResources", cellOptions.Copy(), false);
            builder.AddColumn("Назначенных исполнителей", "AmountResources", cellOptions.Copy(), false);
            builder.AddColumn("Имеют отчетность", "ReportedResources", cellOptions.Copy(), false);
            builder.AddColumn("Суммарные трудозатраты", "ResourceEffort", cellOptions.Copy(), false);

            // The four deviation columns have no title; their header background colour, set below,
            // marks the band.
            builder.AddColumn("", "GreenPercent", cellOptions.Copy(), false);
            builder.AddColumn("", "YellowPercent", cellOptions.Copy(), false);
            builder.AddColumn("", "RedPercent", cellOptions.Copy(), false);
            builder.AddColumn("", "VinousPercent", cellOptions.Copy(), false);
            builder.AddColumn("⌛", "DesertClock", cellOptions.Copy(), false);
            builder.AddColumn("⚫", "GreenClock", cellOptions.Copy(), false);

            builder["Resource"].CellOptions.Width = 25.57;

            builder["ActivePlans"].CellOptions.Width = 10.57;
            builder["ActiveWorks"].CellOptions.Width = 10.57;
            builder["EmptyWorks"].CellOptions.Width = 10.57;
            builder["AmountWorks"].CellOptions.Width = 10.57;
            builder["ActiveResources"].CellOptions.Width = 10.57;
            builder["AmountResources"].CellOptions.Width = 10.57;
            builder["ReportedResources"].CellOptions.Width = 10.57;
            builder["ResourceEffort"].CellOptions.Width = 10.57;
            builder["GreenPercent"].CellOptions.Width = 10.57;
            // Header colours follow the CountIndicatorPercent bands: green for 0, yellow up to 20,
            // red up to 50 and DarkPastelRed above.
            builder["GreenPercent"].CellOptions.BackgroundColor = XLColor.Green;
            builder["YellowPercent"].CellOptions.Width = 10.57;
            builder["YellowPercent"].CellOptions.BackgroundColor = XLColor.Yellow;
            builder["RedPercent"].CellOptions.Width = 10.57;
            builder["RedPercent"].CellOptions.BackgroundColor = XLColor.Red;
            builder["VinousPercent"].CellOptions.Width = 10.57;
            builder["VinousPercent"].CellOptions.BackgroundColor = XLColor.DarkPastelRed;
            builder["DesertClock"].CellOptions.Width = 10.57;
            // The two clock columns use large, coloured glyph headers for the hourglass and circle
            // counts.
            builder["DesertClock"].CellOptions.FontColor = XLColor.EarthYellow;
            builder["DesertClock"].CellOptions.FontSize = 14;
            builder["GreenClock"].CellOptions.Width = 10.57;
            builder["GreenClock"].CellOptions.FontColor = XLColor.Green;
            builder["GreenClock"].CellOptions.FontSize = 14;

            return builder.GetResult();
        }

        /// <summary>
        /// Data rows alternate white and light gray, starting with white; when there is at least
        /// one record, a bold total row follows and continues the alternation.
        /// </summary>
        private IEnumerable<ReportSheetRow> GenerateRows()
        {
            var result = new List<ReportSheetRow>();
            var isGrayBackground = false;

            foreach (var record in _reportRecords)
            {
                var row = new ReportSheetRow
                {
                    Data = new Dictionary<string, object>(),
                    Options = new Dictionary<string, ReportSheetCellOptions>()
                };

                SetReportSheetRowStyle(row, isGrayBackground);
                SetReportSheetRowValue(row, record);
                result.Add(row);
                isGrayBackground = !isGrayBackground;
            }

            if (_reportRecords.Count > 0)
            {
                var sumRow = new ReportSheetRow
                {
                    Data = new Dictionary<string, object>(),
                    Options = new Dictionary<string, ReportSheetCellOptions>()
                };
                // Data rows are taken to occupy sheet rows 3 to Count + 2. Example: with 4
                // departments, rows 3 to 6 are summed.
                SetReportSheetRowSum(sumRow, _reportRecords.Count + 2);
                SetReportSheetRowStyle(sumRow, isGrayBackground, true);
                result.Add(sumRow);
            }

            return result;
        }

        /// <summary>
        /// Writes the record's counts under the column keys, with the department name in the
        /// Resource cell.
        /// </summary>
        private void SetReportSheetRowValue(ReportSheetRow reportRow, QuarterlyReportRecord record)
        {
            reportRow.Data.Add("Resource", record.Resource.Name);
            reportRow.Data.Add("ActivePlans", record.ActivePlans);
            reportRow.Data.Add("ActiveWorks", record.ActiveWorks);
            reportRow.Data.Add("EmptyWorks", record.EmptyWorks);
            reportRow.Data.Add("AmountWorks", record.AmountWorks);
            reportRow.Data.Add("ActiveResources", record.ActiveResources);
            reportRow.Data.Add("AmountResources", record.AmountResources);
            reportRow.Data.Add("ReportedResources", record.ReportedResources);
            reportRow.Data.Add("ResourceEffort", record.ResourceEffort);

            reportRow.Data.Add("GreenPercent", record.QuarterlyReportIndicators.GreenPercent);
            reportRow.Data.Add("YellowPercent", record.QuarterlyReportIndicators.YellowPercent);
            reportRow.Data.Add("RedPercent", record.QuarterlyReportIndicators.RedPercent);
            reportRow.Data.Add("VinousPercent", record.QuarterlyReportIndicators.VinousPercent);
            reportRow.Data.Add("DesertClock", record.QuarterlyReportIndicators.DesertClock);
            reportRow.Data.Add("GreenClock", record.QuarterlyReportIndicators.GreenClock);
        }

        private void SetReportSheetRowSum(ReportSheetRow reportRow, int rowCount)
        {
            // The label goes in the Resource column, and each column from ActivePlans on gets a
            // SUM over its own column across all data rows.
            reportRow.Data.Add("Resource", "ИТОГО");
            reportRow.Data.Add("ActivePlans", GetSumFunction(2, 3, 2, rowCount));
            reportRow.Data.Add("ActiveWorks", GetSumFunction(3, 3, 3, rowCount));
            reportRow.Data.Add("EmptyWorks", GetSumFunction(4, 3, 4, rowCount));
            reportRow.Data.Add("AmountWorks", GetSumFunction(5, 3, 5, rowCount));
            reportRow.Data.Add("ActiveResources", GetSumFunction(6, 3, 6, rowCount));
            reportRow.Data.Add("AmountResources", GetSumFunction(7, 3, 7, rowCount));
            reportRow.Data.Add("ReportedResources", GetSumFunction(8, 3, 8, rowCount));
            reportRow.Data.Add("ResourceEffort", GetSumFunction(9, 3, 9, rowCount));

            reportRow.Data.Add("GreenPercent", GetSumFunction(10, 3, 10, rowCount));
            reportRow.Data.Add("YellowPercent", GetSumFunction(11, 3, 11, rowCount));
            reportRow.Data.Add("RedPercent", GetSumFunction(12, 3, 12, rowCount));
            reportRow.Data.Add("VinousPercent", GetSumFunction(13, 3, 13, rowCount));
            reportRow.Data.Add("DesertClock", GetSumFunction(14, 3, 14, rowCount));
            reportRow.Data.Add("GreenClock", GetSumFunction(15, 3, 15, rowCount));
        }

        /// <summary>
        /// Takes the column and row numbers of the top-left and bottom-right corners of the summed
        /// range.
        /// </summary>
        private ReportSheetCellSimpleFunction GetSumFunction(int leftUpCol, int leftUpRow, int rightDownCol, int rightDownRow)
        {
            return new ReportSheetCellSimpleFunction
            {
                Name = "SUM",
                Range = new CellRange
                {
                    LeftColNumber = leftUpCol,
                    LeftRowNumber = leftUpRow,
                    RightColNumber = rightDownCol,
                    RightRowNumber = rightDownRow,
                }
            };
        }

        /// <summary>
        /// Every cell gets its own copy of the row style, so that setting the type or number format
        /// of one column leaves the others unchanged.
        /// </summary>
        private void SetReportSheetRowStyle(ReportSheetRow reportRow, bool isGrayBackground, bool isBold = false)
        {
            var row = GetRowStyleOptions();
            row.HorizontalAlign = ReportSheetCellHorizontalAlign.Center;

            if (isGrayBackground)
            {
                row.BackgroundColor = XLColor.LightGray;
            }

            if(isBold)
            {
                row.IsBold = true;
            }

            var numberRow = row.Copy();
            numberRow.HorizontalAlign = ReportSheetCellHorizontalAlign.Right;

            // матрица:
            // название колонки => Стиль строки
            reportRow.Options.Add("Resource", row.Copy());
            reportRow.Options.Add("ActivePlans", row.Copy());
            reportRow.Options.Add("ActiveWorks", row.Copy());
            reportRow.Options.Add("EmptyWorks", row.Copy());
            reportRow.Options.Add("AmountWorks", row.Copy());
            reportRow.Options.Add("ActiveResources", row.Copy());
            reportRow.Options.Add("AmountResources", row.Copy());
            reportRow.Options.Add("ReportedResources", row.Copy());
            reportRow.Options.Add("ResourceEffort", row.Copy());
            reportRow.Options.Add("GreenPercent", row.Copy());
            reportRow.Options.Add("YellowPercent", row.Copy());
            reportRow.Options.Add("RedPercent", row.Copy());
            reportRow.Options.Add("VinousPercent", row.Copy());
            reportRow.Options.Add("DesertClock", row.Copy());
            reportRow.Options.Add("GreenClock", row.Copy());

            reportRow.Options["Resource"].CellType = XLCellValues.Text;
            // Every column but Resource is typed as a number.
            reportRow.Options["ActivePlans"].CellType = XLCellValues.Number;
            reportRow.Options["ActiveWorks"].CellType = XLCellValues.Number;
            reportRow.Options["EmptyWorks"].CellType = XLCellValues.Number;
            reportRow.Options["AmountWorks"].CellType = XLCellValues.Number;
            // Thousands grouping with two decimals, as for ResourceEffort below.
            reportRow.Options["AmountWorks"].NumberFormat = "#,##0.00";
            reportRow.Options["ActiveResources"].CellType = XLCellValues.Number;
            reportRow.Options["AmountResources"].CellType = XLCellValues.Number;
            reportRow.Options["ReportedResources"].CellType = XLCellValues.Number;
            reportRow.Options["ResourceEffort"].CellType = XLCellValues.Number;
            reportRow.Options["ResourceEffort"].NumberFormat = "#,##0.00";
            reportRow.Options["GreenPercent"].CellType = XLCellValues.Number;
            reportRow.Options["YellowPercent"].CellType = XLCellValues.Number;
            reportRow.Options["RedPercent"].CellType = XLCellValues.Number;
            reportRow.Options["VinousPercent"].CellType = XLCellValues.Number;
            reportRow.Options["DesertClock"].CellType = XLCellValues.Number;
            reportRow.Options["GreenClock"].CellType = XLCellValues.Number;
        }

        // Используется для выполнения функций в UI потоке
        // Пример:
        // _currentVm = InvokeMethod(() => (PlanViewModel) plan);
        protected T InvokeMethod<T>(Func<T> func)
        {
            T result = default(T);
            // Dispatcher.Invoke runs the delegate synchronously on the dispatcher thread and
            // returns after it finishes, so result already holds func's value when it is returned.
            base.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
            {
                result = func();
            }));
            return result;
        }
        
        private void Log()
        {
            var directoryPath = FileLogger.GetLogPath();
            var di = new DirectoryInfo(directoryPath);
            // The log directory is created if it does not exist yet.
            if (!di.Exists)
                di.Create();

            // The file is named after the localized Description, and FileMode.Create replaces its
            // contents on each run, so it holds only the latest report's log.
            var fileName = Path.Combine(directoryPath, $"{Description}.txt");
            using (var stream = new FileStream(fileName, FileMode.Create, FileAccess.Write))
            using (var writer = new StreamWriter(stream))
            {
                // Writes one line: a local timestamp followed by the JSON array of log records,
                // one element per department in row order.
                writer.WriteLine($"{DateTime.Now:dd.MM.yy HH:mm:ss} {JsonConvert.SerializeObject(_reportLogRecords)}");
            }
        }
    }
}
