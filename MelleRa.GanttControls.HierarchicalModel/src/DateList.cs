/*
 * Keys dates by their midnight tick count, so each calendar day has one key.
 */
using System;
using MelleRa.GanttControls.ModelsUtils;

namespace MelleRa.GanttControls.HierarchicalModel
{
    public class DateList : LookUpList<long, DateTime>
    {
        protected override long GetKeyFromValue(DateTime value)
        {
            return value.Date.Ticks;
        }
    }
}
