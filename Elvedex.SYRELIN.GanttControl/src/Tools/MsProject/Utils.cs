using System;
using System.Linq;
using Telerik.Windows.Controls.GanttView;

namespace Elvedex.SYRELIN.GanttControl.Tools.MsProject
{
    /// <summary>
    /// Some convertion utilities
    /// </summary>
    class Utils
    {
        /// <summary>
        /// Convert a DependencyType to the string used
        /// for a dependency type in the project file.
        /// </summary>
        public static string ToString(DependencyType dp)
        {
            switch (dp)
            {
                // These codes must match ToDepType below so that a value written and read back
                // gives the same dependency type.
                case DependencyType.FinishFinish:
                    return "0";
                case DependencyType.FinishStart:
                    return "1";
                case DependencyType.StartFinish:
                    return "2";
                case DependencyType.StartStart:
                    return "3";
                default:
                    // Any other dependency type is saved as finish-to-start, the same fallback the
                    // reader uses.
                    return "1";
            }
        }

        /// <summary>
        /// Convert a string form a LAG extended attribute
        /// to a DependencyType. 
        /// </summary>
        public static DependencyType ToDepType(string depString)
        {
            // A null depString throws here; unknown text falls back to finish-to-start instead of
            // failing.
            switch (depString.ToLower())
            {
                case "0":
                    return DependencyType.FinishFinish;
                case "1":
                    return DependencyType.FinishStart;
                case "2":
                    return DependencyType.StartFinish;
                case "3":
                    return DependencyType.StartStart;
                default:
                    return DependencyType.FinishStart;
            }
        }

        /// <summary>
        /// Convert tenth of a minute to a number of hours
        /// </summary>
        public static double TenthOfAMinuteToHours(string tenthOfAMinute)
        {
            double val;
            // Text that won't parse leaves val at 0, so bad input gives 0 hours instead of an
            // error.
            double.TryParse(tenthOfAMinute, out val);
            // One hour is 600 tenths of a minute, e.g. "4800" gives 8.0 hours.
            return val/600.0;
        }

        /// <summary>
        /// Convert from a TimeSpan to a tenths of a minute
        /// string used in the extended attribute.
        /// </summary>
        public static string ToLagString(TimeSpan ts)
        {
            // This is the reverse of TenthOfAMinuteToHours, e.g. 2 hours gives "1200". Fractional
            // minutes give a decimal string.
            return (ts.TotalMinutes * 10).ToString();
        }

        /// <summary>
        /// Convert a time span to a string using the ISO 8601
        /// Duration format.
        /// </summary>
        public static string ToString(TimeSpan ts)
        {
            string result = string.Empty;
            if (ts < TimeSpan.Zero)
                return result;

            result += "PT";         // Start duration and indicate time duration
            // Hours come from TotalHours, not Hours, so days fold into hours: 1 day 2 hours gives
            // "PT26H0M0S". Milliseconds are dropped.
            int hours = (int)Math.Floor(ts.TotalHours);
            result += hours.ToString() + "H";
            result += ts.Minutes.ToString() + "M";
            result += ts.Seconds.ToString() + "S";
            return result;
        }

        /// <summary>
        /// Convert a time of day string HH:mm:ss to a TimeSpan
        /// </summary>
        public static TimeSpan ToTimeOfDay(string timeOfDayString)
        {
            string[] components = timeOfDayString.Split(new char[] { ':' });
            // The string needs at least three colon-separated integer parts, or this throws; parts
            // after the third are ignored.
            return new TimeSpan(int.Parse(components[0]), int.Parse(components[1]), int.Parse(components [2]));
        }

        /// <summary>
        /// Convert from old format to newer one.
        /// </summary>
        internal static AssignmentsList ConvertResourceTextToAssignments(ProjectTask task, Project project)
        {
            AssignmentsList result = new AssignmentsList();
            if (string.IsNullOrEmpty(task.AssignedResources))
                return result;

            string[] resNames = task.AssignedResources.Split(new char[] { ',' });
            foreach (string nameString in resNames)
            {
                string name = nameString;
                // A name with no "[...]" suffix is given full allocation, 100.
                double units = 100.0;
                if (name.IndexOf('[') != -1)
                {
                    // Everything from the first '[' onward goes to the units parser, e.g. "Ann
                    // [50%]" gives the name "Ann" plus the suffix "[50%]".
                    units = ConverterUtils.ParseAllocUnitsString(nameString.Substring(nameString.IndexOf('[')));
                    name = nameString.Substring(0, name.IndexOf('['));
                    name = name.Trim();
                }

                ProjectResource resource = project.ResourceList.GetResourceByName(name);
                int id;
                // If no name matches, a plain integer entry is treated as a resource ID, so
                // resource text may hold IDs as well as names.
                if (resource == null 
                    && int.TryParse(name,out id))
                    resource = project.ResourceList.GetResourceByID(id);

                // Entries that match no resource by name or ID are skipped without an error.
                if (resource != null)
                {
                    if (result.GetAssignmentByResourceID(resource.ID).Length == 0)
                    {
                        ProjectAssignment assi = project.CreateAssignment();
                        assi.ResourceUID = resource.ID;
                        assi.TaskUID = task.ID;
                        // Units are cut to an int, so fractional allocations lose their decimal
                        // part.
                        assi.AllocationUnits = (int)units;
                        result.Add(assi);
                    }
                    else
                    {
                        // just add the existing one ignoring units
                        result.Add(result.GetAssignmentByResourceID(resource.ID)[0]);
                    }
                }
            }
            
            return result;
        }
    }
}
