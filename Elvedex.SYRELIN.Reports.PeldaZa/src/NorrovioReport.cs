/*
 * Builds the data for a report that lists every task of a plan, and is exported for MEF as an
 * IReport that receives the Plan through its constructor. FilterTasks passes all tasks through
 * unchanged. CreateOutputDictionary pairs fixed header labels with per-column value arrays, one
 * entry per task in list order, and hands the result to CheckOnEmptyObjects. Predecessor ids are
 * turned into the sort orders of matching tasks in the same list.
 */
namespace Elvedex.SYRELIN.Reports.PeldaZa
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;
    using Data.Models;
    using BaseReport;
    using Ru.SYRELIN.Localization.Properties;

    [Export(typeof(IReport))]
    public class NorrovioReport : TasksReportBase
    {
        /// <summary>
        /// MEF calls this constructor, supplying the exported Plan, which is handed straight to the
        /// base class.
        /// </summary>
        [ImportingConstructor]
        public NorrovioReport([Import(typeof(Plan))] Plan plan) : base(plan)
        {
        }

        public override string Description => Resources.NorrovioAllWorks;

        public override IEnumerable<Work> FilterTasks(IEnumerable<Work> tasks)
        {
            // No filtering is done, so the report covers every task it is given.
            return tasks;
        }

        protected override Dictionary<string, object> CreateOutputDictionary(
            Plan plan,
            IList<Work> tasks)
        {
            // Every value array is projected from the same list in the same order, so index i in
            // each column describes the same task. NUMBER is the 1-based position (the third task
            // gets 3), not its TaskId or SortOrder. Actual dates and actual effort that are null
            // become empty strings. RealEffort is rounded from total hours with Math.Round, whose
            // default half-to-even rule turns 90 minutes (1.5 h) into "2 ч".
            return CheckOnEmptyObjects(
                new Dictionary<string, object>
                {
                    { "HEADER_NUMBER", Resources.NumberHeader },
                    { "HEADER_TASK_NAME", Resources.WorkHeader },
                    { "HEADER_EFFORT", Resources.EffortHeader },
                    { "HEADER_PREDECESSORS", Resources.PredecessorsHeader },
                    { "HEADER_START_TIME", Resources.StartHeader },
                    { "HEADER_END_TIME", Resources.EndHeader },
                    { "HEADER_INICIATOR", Resources.InitiatorHeader },
                    { "HEADER_RESOURCES", Resources.ResourceHeader },
                    { "HEADER_COMPLITE_PERCENT", Resources.CompleteHeader2 },
                    { "HEADER_REAL_START_TIME", Resources.ActualStartHeader },
                    { "HEADER_REAL_END_TIME", Resources.ActualEndHeader },
                    { "HEADER_REAL_EFFORT", Resources.ActualEffortHeader },
                    { "NUMBER", tasks.Select((x, i) => i + 1).ToArray() },
                    { "TASK_NAME", tasks.Select(x => x.TaskName).ToArray() },
                    { "EFFORT", tasks.Select(x => Math.Round(x.Effort) + " ч").ToArray() },
                    { "PREDECESSORS", tasks.Select(x => GetSortOrderPredecessorsString(x, tasks)).ToArray() },
                    { "START_TIME", tasks.Select(x => x.StartTime.ToString("dd.MM.yy")).ToArray() },
                    { "END_TIME", tasks.Select(x => x.EndTime.ToString("dd.MM.yy")).ToArray() },
                    { "INICIATOR", tasks.Select(x => GetResourseName(x.Iniciator)).ToArray() },
                    { "RESOURCES", tasks.Select(x => GetResourseName(x.Resource)).ToArray() },
                    { "COMPLITE_PERCENT", tasks.Select(x => x.ComplitePercent.ToString("F0") + " %").ToArray() },
                    { "REAL_START_TIME", tasks.Select(x => x.RealStartTime == null ? string.Empty : x.RealStartTime.Value.ToString("dd.MM.yy")).ToArray() },
                    { "REAL_END_TIME", tasks.Select(x => x.RealEndTime == null ? string.Empty : x.RealEndTime.Value.ToString("dd.MM.yy")).ToArray() },
                    {
                        "REAL_EFFORT",
                        tasks.Select(
                            x =>
                            x.RealEffort == null
                                ? string.Empty
                                : Math.Round(x.RealEffort.Value.TotalHours) + " ч").ToArray()
                    }
                });
        }

        /// <summary>
        /// Получить показатель иерархии(WBS) по id
        /// </summary>
        private int? GetSortOrderFromId(int taskId, IEnumerable<Work> tasks)
        {
            // This is a linear search run once per predecessor. If TaskIds repeat, the first match
            // wins, and an id not in the list gives null.
            var task = tasks.FirstOrDefault(x => x.TaskId == taskId);
            return task == null ? (int?)null : task.SortOrder;
        }

        /// <summary>
        /// Получить строку сортировочных кодов предшественников задачи.
        /// </summary>
        /// <param name="work">Задача.</param>
        /// <param name="allTasks">Список всех задач.</param>
        private string GetSortOrderPredecessorsString(Work work, IList<Work> allTasks)
        {
            var result = string.Empty;
            // Predecessor ids that do not resolve are skipped silently. For example, predecessors
            // [5, 9] where task 5 has SortOrder 2 and task 9 is absent produce "2".
            foreach (var item in work.Predecessors)
            {
                var sortOrder = GetSortOrderFromId(item, allTasks);
                if (sortOrder != null)
                {
                    result += sortOrder;
                    result += ", ";
                }
            }
            if (result != string.Empty)
            {
              // This cuts the trailing ", " left by the loop, so "2, 4, " becomes "2, 4". The
              // emptiness check prevents Remove(-2) from throwing when nothing was appended.
              result = result.Remove(result.Length - 2);
            }

            return result;
        }

        /// <summary>
        /// Получить строку имени ресурса или пустую строку, если ресурс или его имя null
        /// </summary>
        /// <param name="res">Ресурс</param>
        private string GetResourseName(Resource res)
        {
            // A missing resource or a missing name both give an empty cell rather than null.
            if (res == null)
            {
                return string.Empty;
            }

            return res.Name == null ? string.Empty : res.Name;
        }
    }
}
