/*
 * Builds a tabular task report for a plan. A subclass picks which tasks to include, and the base
 * orders them by SortOrder. It then fills a dictionary of localized header captions and per-column
 * value arrays, and hands it to the inherited Report overload for the chosen output format. Cost
 * columns go through the current user's finance permission check before the dictionary is
 * returned.
 */
using System.Collections.Generic;
using System.Linq;
using Ru.SYRELIN.Localization.Properties;
using Elvedex.SYRELIN.Data;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.Data.Models.Permissions;
using Elvedex.SYRELIN.DatabaseCache;

namespace Elvedex.SYRELIN.Reports.BaseReport
{
    public abstract class TasksReportBase : ReportBase
    {
        /// <summary>
        /// Plan whose TaskItems feed the report; assigned once in the constructor.
        /// </summary>
        protected readonly Plan Plan;

        protected TasksReportBase(Plan plan)
        {
            Plan = plan;
        }

        /// <summary>
        /// Subclasses decide which of the plan's tasks appear; DoReport sorts the result
        /// afterwards, so implementations need not order it.
        /// </summary>
        public abstract IEnumerable<Work> FilterTasks(IEnumerable<Work> tasks);


        protected override void DoReport(OutputPluginType outputPluginType, string fileName, bool showWhenDone)
        {
            // Materializing the sorted list once keeps every column array built from it in the
            // same row order, so index i in each array describes the same task.
            var resultTasks = FilterTasks(Plan.TaskItems).OrderBy(x => x.SortOrder).ToList();
            var outputDict = CreateOutputDictionary(Plan, resultTasks);
            Report(outputPluginType, fileName, showWhenDone, outputDict);
        }

		protected virtual Dictionary<string, object> CreateOutputDictionary(Plan plan, IList<Work> tasks)
		{
		    var resources = ResourceCache.AllResourcesList;

		    // Every data key has a matching HEADER_ key, and each data value is an array with one
		    // entry per task. For example, three tasks give NUMBER = {1, 2, 3} and three-element
		    // arrays for every other column.
		    var outputDict = new Dictionary<string, object>
		    {
		        {"HEADER_NUMBER", Resources.NumberHeader},
		        {"HEADER_TASK_NAME", Resources.WorkHeader},
		        {"HEADER_EFFORT", Resources.EffortHeader},
		        {"HEADER_START_TIME", Resources.StartHeader},
		        {"HEADER_END_TIME", Resources.EndHeader},
		        {"HEADER_DURATION", Resources.DurationHeader},
		        {"HEADER_COMPLITE_PERCENT", Resources.CompleteHeader2},
		        {"HEADER_INICIATOR", Resources.InitiatorHeader},
		        {"HEADER_RESOURCES", Resources.ResourceHeader},
		        {"HEADER_COST", Resources.CostHeader},
		        {"HEADER_PREDECESSORS", Resources.PredecessorsHeader},
		        {"HEADER_REAL_START_TIME", Resources.ActualStartHeader},
		        {"HEADER_REAL_END_TIME", Resources.ActualEndHeader},
		        {"HEADER_REAL_EFFORT", Resources.ActualEffortHeader},
		        {"HEADER_REAL_COST", Resources.RealCostHeader},
		        {"NUMBER", tasks.Select((x, i) => i + 1).ToArray()},
		        {"TASK_NAME", tasks.Select(x => x.TaskName).ToArray()},
		        {"EFFORT", tasks.Select(x => DisplayEffort(x.Effort)).ToArray()},
		        {"START_TIME", tasks.Select(x => DisplayDateTime(x.StartTime)).ToArray()},
		        {"END_TIME", tasks.Select(x => DisplayDateTime(x.EndTime)).ToArray()},
		        {"DURATION", tasks.Select(x => x.Duration.ConvertToFractialDays(x.StartTime, x.Calendare, x.IsParent)).ToArray()},
		        {"COMPLITE_PERCENT", tasks.Select(x => DisplayPercentValue(x.ComplitePercent)).ToArray()},
		        {"INICIATOR", tasks.Select(x => GetResourseName(x.Iniciator)).ToArray()},
		        {"RESOURCES", tasks.Select(x => GetResourcesDescription(resources, x)).ToArray()},
		        {"COST", tasks.Select(x => x.Cost).ToArray()},
		        {"PREDECESSORS", tasks.Select(x => x.PredecessorIndices).ToArray()},
		        {"REAL_START_TIME", tasks.Select(x => DisplayDateTime(x.RealStartTime)).ToArray()},
		        {"REAL_END_TIME", tasks.Select(x => DisplayDateTime(x.RealEndTime)).ToArray()},
		        {"REAL_EFFORT", tasks.Select(x => DisplayEffort(x.RealEffort)).ToArray()},
		        {"REAL_COST", tasks.Select(x => x.RealCost).ToArray()}
		    };

		    //отфильтровываем скрытое право
		    outputDict = PermissionHelper.CheckReportDictionaryOnFinancePermission(ResourceCache.CurrentUserInfo.GetPermission<FinancePermission>(),
		        outputDict, new List<string> { "COST", "REAL_COST" });

            return CheckOnEmptyObjects(outputDict);
		}

	    /// <summary>
	    /// A task without an initiator gets an empty string instead of null in the INICIATOR
	    /// column.
	    /// </summary>
	    private static string GetResourseName(Resource resource)
	    {
	        return resource?.Name ?? string.Empty;
	    }

	    /// <summary>
	    /// Joins the names of the task's assigned resources, each followed by a space. Two matches
	    /// give "A B " with a trailing space, and no matches give an empty string.
	    /// </summary>
	    private static string GetResourcesDescription(IEnumerable<Resource> resources, Work task)
	    {
	        var resourcesUsage = task.Resources.ResourcesUsageList();

	        var result = string.Empty;

	        foreach (var resourceUsage in resourcesUsage)
	        {
	            // Resources are matched through ResourceCache.IsSameEmployee rather than by plain
	            // equality. Only the first match counts, and usage entries with no match are
	            // skipped silently.
	            var resource = resources.FirstOrDefault(x => ResourceCache.IsSameEmployee(x.ResourceId, resourceUsage.Key));
                
	            if (resource != null)
	            {
	                result += resource.Name + " ";
	            }
	        }
	        return result;
	    }
	}
}
