/*
 * Delegate giving one date's working period; built-in providers return zero length on weekends.
 */
using System;

namespace MelleRa.GanttControls.HierarchicalModel {
    public delegate TimePeriod WorkTimeScheduleProvider(DateTime date);
}
