/*
 * Pairs a System.DayOfWeek value with a display name and holds no logic.
 */
using System;

namespace Elvedex.SYRELIN.Application.ViewModel.Scheduler
{
    public class DayOfWeekViewModel
    {
        public DayOfWeek DayOfWeek { get; set; }

        public string Name { get; set; }
    }
}
