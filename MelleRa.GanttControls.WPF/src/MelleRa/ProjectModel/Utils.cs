/*
 * Converts between project-model values and the text forms used for task data: dependency types as
 * digit codes, lags in tenths of a minute, durations as ISO 8601 style strings and times of day as
 * colon-separated parts. It also turns a comma-separated resource text into assignment objects.
 * All members are static and keep no state.
 */
using MelleRa.Windows.Controls.Gantt;
using MelleRa.Windows.Controls.Gantt.ValueConverters;

namespace MelleRa.ProjectModel
{
    internal class Utils
    {
        /// <summary>
        /// Each dependency type maps to a digit code, from FinishToFinish as "0" through
        /// StartToStart as "3". Any other value is written as "1".
        /// </summary>
        public static string ToString(DependencyType dp)
        {
            switch (dp)
            {
                case DependencyType.FinishToFinish:
                    return "0";
                case DependencyType.FinishToStart:
                    return "1";
                case DependencyType.StartToFinish:
                    return "2";
                case DependencyType.StartToStart:
                    return "3";
                default:
                    return "1";
            }
        }

        /// <summary>
        /// This is the inverse of the string mapping. Unrecognized text, including an empty string,
        /// reads as FinishToStart.
        /// </summary>
        public static DependencyType ToDepType(string depString)
        {
            switch (depString.ToLower())
            {
                case "0":
                    return DependencyType.FinishToFinish;
                case "1":
                    return DependencyType.FinishToStart;
                case "2":
                    return DependencyType.StartToFinish;
                case "3":
                    return DependencyType.StartToStart;
                default:
                    return DependencyType.FinishToStart;
            }
        }

        /// <summary>
        /// Text that fails to parse leaves val at 0, which gives 0 hours. For example, "600" is
        /// 600/10 = 60 minutes, and 60/60 = 1 hour.
        /// </summary>
        public static double TenthOfAMinuteToHours(string tenthOfAMinute)
        {
            double val = 0;
            double.TryParse(tenthOfAMinute, out val);
            return ((val / 10) / 60);
        }

        /// <summary>
        /// Writes tenths of a minute, the unit that TenthOfAMinuteToHours reads back; for example,
        /// 1.5 minutes becomes "15".
        /// </summary>
        public static string ToLagString(System.TimeSpan ts)
        {
            return (ts.TotalMinutes * 10).ToString();
        }

        /// <summary>
        /// Hours are the floored total hours, so whole days fold into the hour count. For example,
        /// 1 day 2 h 30 min has TotalHours 26.5 and becomes "PT26H30M0S". A negative span returns
        /// an empty string.
        /// </summary>
        public static string ToString(System.TimeSpan ts)
        {
            string s = string.Empty;
            if (ts >= System.TimeSpan.Zero)
            {
                s += "PT";
                int hours = (int)System.Math.Floor(ts.TotalHours);
                s += hours.ToString();
                s += "H";
                s += ts.Minutes.ToString();
                s += "M";
                s += ts.Seconds.ToString();
                s += "S";
            }
            return s;
        }

        /// <summary>
        /// Expects at least three colon-separated integer parts; "08:30:00" gives 8 h 30 min, and
        /// any extra parts are ignored.
        /// </summary>
        public static System.TimeSpan ToTimeOfDay(string timeOfDayString)
        {
            string[] timeParts = timeOfDayString.Split(':');
            System.TimeSpan ts = new System.TimeSpan();
            ts = new System.TimeSpan(int.Parse(timeParts[0]),
              int.Parse(timeParts[1]),
              int.Parse(timeParts[2]));
            return ts;
        }

        /// <summary>
        /// Each comma-separated entry names a resource by name or numeric ID, optionally followed
        /// by a bracketed part that is passed to ConverterUtils.ParseAllocUnitsString. Without a
        /// bracket the allocation is 100. Entries that match no resource are skipped.
        /// </summary>
        internal static AssignmentsList
          ConvertResourceTextToAssignments(ProjectTask task,
            Project project)
        {
            AssignmentsList assignList = new AssignmentsList();
            if (!string.IsNullOrEmpty(task.AssignedResources))
            {
                string[] resourceNames = task.AssignedResources.Split(',');
                foreach (string resource in resourceNames)
                {
                    double allocUnits = 100;
                    string resName = resource;
                    // The text from the bracket onward is parsed as the allocation, and the
                    // trimmed text before it is used as the resource name.
                    if (resource.IndexOf('[') != -1)
                    {
                        allocUnits = ConverterUtils.ParseAllocUnitsString(
                            resource.Substring(resource.IndexOf('[')));
                        resName = resource.Substring(0, resource.IndexOf('['));
                        resName = resName.Trim();
                    }
                    ProjectResource res =
                      project.ResourceList.GetResourceByName(resName);
                    int resID;
                    // A numeric name is tried as a resource ID only when no resource has that
                    // name.
                    if (res == null)
                    {
                        if (int.TryParse(resName, out resID))
                            res = project.ResourceList.GetResourceByID(resID);
                    }
                    if (res != null)
                    {
                        // A resource listed twice gets a single assignment object, which is added
                        // to the list a second time instead of a new one being created.
                        if (assignList.GetAssignmentByResourceID(res.ID).Length == 0)
                        {
                            ProjectAssignment pa = project.CreateAssignment();
                            pa.ResourceUID = res.ID;
                            pa.TaskUID = task.ID;
                            // A fractional allocation is truncated, so 62.5 becomes 62.
                            pa.AllocationUnits = (int)allocUnits;
                            assignList.Add(pa);
                        }
                        else
                            assignList.Add(assignList.GetAssignmentByResourceID(res.ID)[0]);
                    }

                }
            }

            return assignList;
        }
    }
}
