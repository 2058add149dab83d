/*
 * One-way binding converter that builds the tooltip content for a Gantt activity view passed as
 * the converter parameter, ignoring the bound value. It formats dates, effort, duration and
 * progress from the activity and its data source into a TaskToolTip. If there is no activity view,
 * activity or data source, it returns an empty 100 by 100 Grid.
 */
using System;
using System.Windows.Data;
using MelleRa.Windows.Controls.Gantt;
using MelleRa.Windows.Controls.Gantt.Model;
using MelleRa.Windows.Controls.Gantt.View;
using Elvedex.SYRELIN.Application.View.Extensions;
using Elvedex.SYRELIN.Data;

namespace Elvedex.SYRELIN.Application.ViewModel.Converters
{
  public class TaskTooltipProvider : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      var activityView = parameter as IActivityView;
      if (activityView?.Activity == null)
      {
        return new System.Windows.Controls.Grid
               {
                 Width = 100,
                 Height = 100
               };
      }
      var dataSource = activityView.Activity.GetDataSource();
      if (dataSource == null)
      {
        return new System.Windows.Controls.Grid
               {
                 Width = 100,
                 Height = 100
               };
      }
      var task = activityView.Activity;

      // Missing dates become empty text; other dates use the current culture's short date format.
      Func<DateTime?, string> getDate = (date) =>
      {
        if (!date.HasValue)
        {
          return String.Empty; 
        }
        return date.Value.ToShortDateString();
      };

      DateTime endtime;
      // An end time at exactly 00:00 is shown as the previous day, so an end at 00:00 on day 10
      // displays as day 9. DateTime.MinValue is kept as it is, because subtracting a day from it
      // would throw.
      if (DateTime.MinValue.Equals(activityView.Activity.EndTime))
      {
        endtime = activityView.Activity.EndTime;
      }
      else
      {
        endtime = activityView.Activity.EndTime.Hour == 0
                    ? activityView.Activity.EndTime.AddDays(-1)
                    : activityView.Activity.EndTime;
      }

      // Start comes straight from the activity, while End uses the adjusted end time.
      return new TaskToolTip
             {
               TaskName = dataSource.TaskName,
               Start = getDate(task.StartTime),
               End = getDate(endtime),
               Effort = dataSource.Effort.GetHoursMinutesString(),
               Duration = dataSource.Duration.ConvertToDayHourMinutesString(dataSource.StartTime, dataSource.Calendare, task.GetResourceUsage(), dataSource.IsParent),
               Progress = $"{dataSource.ComplitePercent:f0}%"
             };
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      throw new NotImplementedException();
    }
  }
}
