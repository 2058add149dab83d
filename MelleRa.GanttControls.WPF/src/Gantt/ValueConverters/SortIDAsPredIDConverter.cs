/*
 * Rewrites predecessor strings between two numberings of activities for a binding. Convert parses
 * the string with DataBoundGanttModel.ProcessPredecessorString, looks each number up through
 * GC.Model's indexer and writes that activity's SortOrder. ConvertBack finds the activity whose
 * SortOrder equals each number and writes its ID. Both methods rebuild every entry with
 * CreateDepStringFor, so dependency type and lag carry through, and both read the lag unit from
 * GC.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using MelleRa.Windows.Controls.Gantt.Model;

namespace MelleRa.Windows.Controls.Gantt.ValueConverters
{
    public class SortIDAsPredIDConverter : IValueConverter
    {
        /// <summary>
        /// Must be set before Convert runs, because Convert throws otherwise.
        /// </summary>
        public GanttControl GC { get; set; }
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (GC == null)
            {
                throw new Exception("SortIDAsPredIDConverter's GC property is not set. Remember to set this to a valid GanttControl instance before the Convert method get called.");
            }
            // Anything other than a string, including null, passes through unchanged.
            if (value == null || !(value is String))
            {
                return value;
            }
            int[] preds;
            DependencyType[] depType;
            TimeSpan[] lag;
            string compStr;
            double lagStringUnits = GC.LagStringUnitsInHours;
            DataBoundGanttModel.ProcessPredecessorString(value.ToString(), lagStringUnits, out preds, out depType, out lag, out compStr);
            string result = string.Empty;
            if (preds.Length > 0)
            {
                for (int i = 0; i < preds.Length; i++)
                {
                    int sortID = preds[i];
                    IActivity activity = GC.Model[sortID];
                    string depStr = CreateDepStringFor(activity.SortOrder, depType[i], lag[i], lagStringUnits);
                    result += depStr;
                    result += ",";
                }
            }
            // Entries are joined with commas, and an empty predecessor list yields an empty
            // string.
            return result.TrimEnd(',');
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || !(value is String))
            {
                return value;
            }

            int[] preds;
            DependencyType[] depType;
            TimeSpan[] lag;
            string compStr;
            double lagStringUnits = GC.LagStringUnitsInHours;
            DataBoundGanttModel.ProcessPredecessorString(value.ToString(), lagStringUnits, out preds, out depType, out lag, out compStr);
            string result = string.Empty;
            if (preds.Length > 0)
            {
                for (int i = 0; i < preds.Length; i++)
                {
                    int sortID = preds[i];
                    IActivity activity = GetActivityFromSortID(sortID);
                    // Numbers with no matching SortOrder are dropped from the result.
                    if (activity != null)
                    {
                        string depStr = CreateDepStringFor(activity.ID, depType[i], lag[i], lagStringUnits);
                        result += depStr;
                        result += ",";
                    }
                }
            }
            return result.TrimEnd(',');
        }

        /// <summary>
        /// Appends FF, SF or SS for those dependency types and no suffix for any other type, then
        /// adds the lag in lag-string units with invariant formatting. Example: id 5, StartToStart,
        /// a 16-hour lag and 8 hours per unit give "5SS+2". A lag of minus 4 hours gives "5SS-0.5",
        /// and a zero lag adds nothing.
        /// </summary>
        private string CreateDepStringFor(int id, DependencyType depType, TimeSpan lag, double lagStringUnitsInHours)
        {
            string idText = id.ToString();
            switch (depType)
            {
                case DependencyType.FinishToFinish:
                    idText += "FF";
                    break;
                case DependencyType.StartToFinish:
                    idText += "SF";
                    break;
                case DependencyType.StartToStart:
                    idText += "SS";
                    break;
                default:
                    break;
            }
            if (lag > TimeSpan.Zero)
            {
                idText += "+" + (lag.TotalHours / lagStringUnitsInHours).ToString(CultureInfo.InvariantCulture);
            }
            else if (lag < TimeSpan.Zero)
            {
                idText += "-" + (-(lag.TotalHours / lagStringUnitsInHours)).ToString(CultureInfo.InvariantCulture);
            }

            return idText;
        }

        private IActivity GetActivityFromSortID(int sortID)
        {
            return RecursivelyFindSortID(GC.Model.Activities, sortID);
        }

        /// <summary>
        /// Searches depth-first, checking each activity before its children, and returns the first
        /// match in list order, or null when the tree has none.
        /// </summary>
        private IActivity RecursivelyFindSortID(System.Collections.Generic.IEnumerable<IActivity> list, int sortID)
        {
            foreach (IActivity activity in list)
            {
                if (activity.SortOrder == sortID)
                {
                    return activity;
                }
                else if (activity.ChildActivities != null && activity.ChildActivities.Count > 0)
                {
                    IActivity a = RecursivelyFindSortID(activity.ChildActivities, sortID);
                    if (a != null)
                    {
                        return a;
                    }
                }
            }
            return null;
        }
    }
}
