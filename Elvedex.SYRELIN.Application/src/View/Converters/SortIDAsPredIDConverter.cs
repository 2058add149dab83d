/*
 * Translates predecessor strings between two numbering schemes. Convert reads each predecessor
 * number as a key into GC.GanttModel and writes that activity's SortOrder. ConvertBack reads the
 * numbers as sort orders, finds the matching activity by a depth-first search under the project
 * activity, and writes its Id. Both directions parse with
 * DataBoundPlanGantt.ProcessPredecessorString and rebuild each entry with CreateDepStringFor,
 * keeping its dependency type and lag and joining entries with commas. Entries whose activity
 * cannot be found are dropped.
 */
using Elvedex.SYRELIN.Application.View.PlanGantt;
using Elvedex.SYRELIN.GanttControl.Models;
using Elvedex.SYRELIN.GanttControl.Interfaces;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Telerik.Windows.Controls.GanttView;
using DependencyType = Telerik.Windows.Controls.GanttView.DependencyType;

namespace Elvedex.SYRELIN.Application.View.Converters
{
  public class SortIDAsPredIDConverter : IValueConverter
  {
    /// <summary>
    /// This property is static, so one gantt control serves every converter instance. Convert
    /// throws if it is unset. GetActivityFromSortId reads it too and casts its GanttModel to
    /// BasePlanGantt.
    /// </summary>
    public static SyrelinGanttControl GC { get; set; }

    #region Члены IValueConverter

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if (GC == null)
      {
        throw new Exception("SortIDAsPredIDConverter's GC property is not set. Remember to set this to a valid GanttControl instance before the Convert method get called.");
      }
      // Non-string values, including null, are returned unchanged.
      var str = value as string;
      if (str == null)
      {
        return value;
      }

      // CreateDepStringFor divides the lag's TotalHours by this value, so with 1.0 a lag of 36
      // hours is written as +36.
      var lagInterval = 1.0;//1 is day

      int[] predecessorIds;
      DependencyType[] relations;
      TimeSpan[] lagTimes;
      string calendarName;
      
      DataBoundPlanGantt.ProcessPredecessorString(str, lagInterval, out predecessorIds, out relations, out lagTimes, out calendarName);

      var fixedString = string.Empty;

      // When nothing parses, the result is an empty string rather than the original text.
      if (predecessorIds.Length == 0)
      {
        return fixedString;
      }

      for (var i = 0; i < predecessorIds.Length; i++)
      {
        var pred = predecessorIds[i];
        // Looks up the activity by the parsed number used as a model key, then writes back its sort order.
        var predPlanActivity = GC?.GanttModel[pred];
        
        // Unknown keys are skipped, so the output can list fewer predecessors than the input.
        if (predPlanActivity == null)
          continue;

        var subStr = CreateDepStringFor(predPlanActivity.SortOrder, relations[i], lagTimes[i], lagInterval);

        fixedString += subStr;
        fixedString += ",";
      }

      // TrimEnd drops the trailing comma. If every entry was skipped, the result is empty.
      return fixedString.TrimEnd(',');
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      var str = value as string;
      if (str == null)
      {
        return value;
      }
      var lagInterval = 1;//1 is day;

      int[] predecessorIds;
      DependencyType[] relations;
      TimeSpan[] lagTimes;
      string calendarName;

      DataBoundPlanGantt.ProcessPredecessorString(str, lagInterval, out predecessorIds, out relations, out lagTimes, out calendarName);

      var fixedString = string.Empty;

      if (predecessorIds.Length == 0)
      {
        return fixedString;
      }

      for (var i = 0; i < predecessorIds.Length; i++)
      {
        var sortId = predecessorIds[i];
        // The parsed numbers are sort orders here, not model keys, so the activity tree is
        // searched instead of indexing GanttModel.
        var predPlanActivity = GetActivityFromSortId(sortId);

        if (predPlanActivity != null)
        {
          var subStr = CreateDepStringFor(predPlanActivity.Id, relations[i], lagTimes[i], lagInterval);

          fixedString += subStr;
          fixedString += ",";
        }
      }
      return fixedString.TrimEnd(',');
    }

    /// <summary>
    /// Builds one entry from the number, a dependency suffix and a signed lag. FinishToFinish adds
    /// FF, StartToFinish adds SF and StartToStart adds SS; any other type adds no suffix. The lag
    /// is expressed in lagStringUnitsInHours units and formatted with the invariant culture, so
    /// fractions use a dot. For example, id 7, StartToStart and a 12-hour lag with units of 1 give
    /// 7SS+12. A zero lag adds nothing.
    /// </summary>
    string CreateDepStringFor(int id, DependencyType depType, TimeSpan lag, double lagStringUnitsInHours)
    {
      var str = id.ToString();
      switch (depType)
      {
        case DependencyType.FinishToFinish:
          str += "FF";
          break;
        case DependencyType.StartToFinish:
          str += "SF";
          break;
        case DependencyType.StartToStart:
          str += "SS";
          break;
        default:
          //ничего не дописываем
          break;
      }

      if(lag > TimeSpan.Zero)
      {
        str += ("+" + (lag.TotalHours / lagStringUnitsInHours).ToString(CultureInfo.InvariantCulture));
      }
      else if (lag < TimeSpan.Zero)
      {
          // The value is negated after division, so the number itself is positive and the sign
          // comes only from the explicit minus. For example, -6 hours gives -6.
          str += ("-" + (-(lag.TotalHours / lagStringUnitsInHours)).ToString(CultureInfo.InvariantCulture));
      }
      return str;
    }

    IPlanActivity GetActivityFromSortId(int sortId)
    {
      return RecursivelyFindSortID(((BasePlanGantt)GC.GanttModel).ProjectActivity.ChildActivities, sortId);
    }

    /// <summary>
    /// Walks the tree depth-first, testing each parent before its children, and returns the first
    /// match. With duplicate sort orders the earliest one in that walk wins. It returns null when
    /// nothing matches.
    /// </summary>
    IPlanActivity RecursivelyFindSortID(IEnumerable<IPlanActivity> list, int sortId)
    {
      foreach (var activity in list)
      {
        if (activity.SortOrder == sortId)
        {
          return activity;
        }
        if (activity.ChildActivities != null && activity.ChildActivities.Count > 0)
        {
          var foundActivity = RecursivelyFindSortID(activity.ChildActivities, sortId);
          if (foundActivity != null)
          {
            return foundActivity;
          }
        }
      }
      return null;
    }

    #endregion
  }
}
