/*
 * Finds the activity whose Id is one less than the given activity's Id, searching all activities
 * in the model. GetActivityIndex returns the Id. A null activity, an Id of 0, or no match returns
 * null.
 */
using Elvedex.SYRELIN.Application.View.PlanGantt;
using Elvedex.SYRELIN.GanttControl.Interfaces;
using System.Linq;

namespace Elvedex.SYRELIN.Application.View.Extensions
{
  public static class GanttModelExtension
  {
    public static IPlanActivity GetUpstairsActivity(this IPlanGanttModel ganttModel, IPlanActivity currentActivity, SyrelinGanttControl gantt)
    {
      if (currentActivity == null)
        return null;

      var currentIndex = currentActivity;
      var index = GetActivityIndex(currentIndex);

      // For example, Id 5 looks for Id 4 and returns the first such match in AllActivities.
      if (index != 0)
      {
        IPlanActivity parentActivity = ganttModel.AllActivities.FirstOrDefault(aw => GetActivityIndex(aw) == index - 1);
        if (parentActivity != null)
          return parentActivity;
      }

      return null;
    }

    public static int GetActivityIndex(IPlanActivity activityView)
    {
      return activityView.Id;
    }
  }
}
