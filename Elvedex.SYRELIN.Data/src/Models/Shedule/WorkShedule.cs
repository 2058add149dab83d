/*
 * Works out how much of a given day a resource works by checking calendars in a fixed order, and
 * wraps that rule in a WorkTimeSchedule for effort over a span. WorkTime is the core: it walks
 * exception sources from the resource's plan entry out to the company calendar and returns the
 * first match, and otherwise asks the custom, resource or plan calendar. PlanShedule and Resource
 * are read on each call, and the schedule object is built once, on first access, around WorkTime.
 */
using System;
using MelleRa.GanttControls.HierarchicalModel;
using Elvedex.SYRELIN.Data.Interfaces;
using Elvedex.SYRELIN.Data.Settings;


namespace Elvedex.SYRELIN.Data.Models.Shedule
{
    /// <summary>
    /// Работы с рабочим календарем
    /// </summary>
    public class WorkShedule
    {
        private WorkTimeSchedule _shedule;

        public PlanShedule PlanShedule { get; set; }
        public Resource Resource { get; set; }

        public WorkTimeSchedule Schedule
        {
            // Built on first read, with WorkTime as the function that gives each day's working
            // period.
            get { return _shedule ?? (_shedule = new WorkTimeSchedule("Work shedule", WorkTime)); }
            set { }
        }

	    public ResourceShedule ResourceShedule { get { return Resource?.Calendar; } }

		/// <summary>
		/// Расчет времени исходя из настроек календарей
		/// </summary>
		/// <param name="date"></param>
		/// <returns></returns>
		private TimePeriod WorkTime(DateTime date)
        {
            // Without a plan calendar, every day gets a zero-length working period starting at the
            // given date.
            if (PlanShedule == null)
                return new TimePeriod(date, TimeSpan.Zero);

            // The exception checks below run in priority order, and the first match returns at
            // once: the resource's entry in the plan calendar, the resource's own calendar, the
            // plan calendar, the resource calendar's parents, then the company calendar. For
            // example, a company holiday is overridden by an exception for that date in the
            // resource's own calendar.
            var resourcePlanShedule = PlanShedule.GetResoursePlanSchedule(Resource);

            //1) Расчет исключений

            //1.1. Исключения имплант.календаря
            if (resourcePlanShedule != null && resourcePlanShedule.HasExceptionEx(date, out var hasException))
                return hasException;

            //1.2. Исключения проектного календаря
			if (Resource != null && Resource.Calendar != null && Resource.Calendar.HasException(date, out hasException))
                return hasException;

            //1.3. Исключения календаря плана
            if (PlanShedule.HasExceptionEx(date, out hasException))
                return hasException;

            //1.4. Исключения родительских календарей проектного календаря
			if (Resource != null && Resource.Calendar != null && Resource.Calendar.ParentHasException(date, out hasException))
                return hasException;

            //1.5. Исключения календаря ресурса по компании.
		    if (GlobalSettings.CompanyExceptionSchedule.HasException(date, out hasException))
                return hasException;

            //2. Без исключений

            if (resourcePlanShedule != null && resourcePlanShedule.IsCustomSchedule)
            {
                // A custom resource entry computes its working time against the resource's own
                // calendar when the plan uses the default calendar, and against the plan calendar
                // otherwise. Without a custom entry, a default plan calendar defers to the
                // resource calendar when one exists, and every other case uses the plan calendar.
                hasException = PlanShedule.IsDefaultShedule ? 
                    resourcePlanShedule.CalculateWorkingTimeByOutherSchedule(date, ResourceShedule) : 
                    resourcePlanShedule.CalculateWorkingTimeByOutherSchedule(date, PlanShedule);
            }

            else if (PlanShedule.IsDefaultShedule && ResourceShedule != null)
                hasException = ResourceShedule.CalculateWorkingTime(date);
            else
                hasException = PlanShedule.CalculateWorkingTime(date);

            return hasException;
        }

	    public decimal GetWorkHours(DateTime date)
	    {
		    // Converts the day's working period to hours; for example, a period of 7 h 30 min
		    // gives 7.5.
		    return (decimal)(WorkTime(date).Duration.TotalHours);
	    }

	    public TimeSpan GetWorkEffortByTimes(DateTime startTime, DateTime endTime)
	    {
		    // The span given to GetEffort ends one day after endTime; for example, an endTime at
		    // midnight starting day 5 is passed as midnight starting day 6.
		    return Schedule.GetEffort(startTime, endTime.AddDays(1));
	    }
    }
}
