/*
 * Keys each DateTime by its midnight ticks, so two times on one day clash as duplicate keys.
 */
namespace MelleRa.Windows.Controls.Gantt
{
    using System;
    using MelleRa.Windows.Controls.Gantt.Utils;

    // Key - DateTime.Ticks
    // Value - DateTime
    public class DateList : LookUpList<long, DateTime>
    {
        protected override long GetKeyFromValue(DateTime value)
        {
            return value.Date.Ticks;
        }
    }
}
