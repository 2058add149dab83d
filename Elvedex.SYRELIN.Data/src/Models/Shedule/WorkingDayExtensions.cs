/*
 * Deep-copies a sequence of working days into a new list via WorkingDay.Clone, returning null for
 * null input.
 */
using System.Collections.Generic;
using System.Linq;

namespace Elvedex.SYRELIN.Data.Models.Shedule
{
    public static class WorkingDayExtensions
    {
        public static List<WorkingDay> CloneSequence(this IEnumerable<WorkingDay> workingDays)
        {
            if (workingDays == null) return null;

            return workingDays.Select(oldDay => (WorkingDay)oldDay.Clone()).ToList();
        }
    }
}
